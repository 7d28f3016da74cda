/*
 * Loads the sales and non-sale cash movements that fall inside a set of cash register periods and
 * groups them for a cash report. Assigning Periods calls Refresh, which runs two eagerly loaded
 * queries filtered by each period's register or cash account and date window, stores the results
 * and rebuilds the payment, supplier and other-movement groups. Each grouping pass keys items by
 * account and by whether they amend a transaction from before their period, creating a group the
 * first time a key appears and accumulating its total as items are added. Toggling
 * GroupByCompetence rebuilds only the supplier groups from the sales already loaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport.Data
{
    /// <summary>
    /// Observable holder of the report data; the grouped lists are recomputed from Sales and
    /// OtherMovements rather than edited in place.
    /// </summary>
    public class CashReportDataContext : ObservableObject
    {
        private IReadOnlyList<CashRegisterPeriod> periods = new List<CashRegisterPeriod>();

        public IReadOnlyList<CashRegisterPeriod> Periods
        {
            get => periods;
            // SetProperty returns true only when the value actually changes, so assigning the same
            // list instance again does not requery the database.
            set { if(SetProperty(ref periods, value)) { Refresh(); } }
        }
        public IReadOnlyList<Sale> Sales { get; private set; } = new List<Sale>();
        public IReadOnlyList<Movement> OtherMovements { get; private set; } = new List<Movement>();

        private bool groupByCompetence = false;
        public bool GroupByCompetence
        {
            get => groupByCompetence;
            set
            {
                if (SetProperty(ref groupByCompetence, value))
                {
                    // Only the supplier grouping reads GroupByCompetence, so the other groups and
                    // the loaded data are left as they are and no query runs.
                    SupplierGroups = GetSupplierGroups();
                    OnPropertyChanged(nameof(SupplierGroups));
                }
            }
        }

        public IReadOnlyList<PaymentGroup> PaymentGroups { get; private set; } = new List<PaymentGroup>();
        public IReadOnlyList<SupplierGroup> SupplierGroups { get; private set; } = new List<SupplierGroup>();
        public IReadOnlyList<OtherMovementsGroup> OtherMovementsGroups { get; private set; } = new List<OtherMovementsGroup>();

        public bool HasAnyData => Sales.Count > 0 || OtherMovements.Count > 0;

        /// <summary>
        /// Grouping reads Sales and OtherMovements, so both queries must finish and be assigned
        /// before the Get*Groups calls below.
        /// </summary>
        public void Refresh()
        {
            // Busca os dados do banco
            var salesQuery = Sale.NewQuery()
                .Select("Sales.*").Join("Transactions", "Transactions.Id", "Sales.TransactionId", "=")
                .WithRelation(nameof(Sale.Client))
                .WithRelation(nameof(Sale.CashRegister))
                .WithRelation($"{nameof(Sale.Transaction)}.{nameof(Transaction.User)}")
                .WithRelation($"{nameof(Sale.Transaction)}.{nameof(Transaction.Workstation)}")
                .WithRelation($"{nameof(Sale.Transaction)}.{nameof(Transaction.CancelsTransaction)}")
                .WithRelation(nameof(Sale.OperationKind))
                .WithRelation(nameof(Sale.Competence))
                .WithRelation($"{nameof(Sale.SalePayments)}.{nameof(SalePayment.Movement)}.{nameof(Movement.Account)}")
                .WithRelation($"{nameof(Sale.SalePayments)}.{nameof(SalePayment.Debt)}")
                .WithRelation($"{nameof(Sale.SalePayments)}.{nameof(SalePayment.PaymentMethod)}")
                .WithRelation($"{nameof(Sale.SaleLines)}.{nameof(SaleLine.Movement)}.{nameof(Movement.Account)}")
                .WithRelation($"{nameof(Sale.SaleLines)}.{nameof(SaleLine.Product)}")
                .WithRelation($"{nameof(Sale.SaleLines)}.{nameof(SaleLine.Debt)}")
                .WithScope(PeriodScopeForSales);

            // Sale transactions are excluded here because their movements are already reached
            // through the sales' payments and lines loaded above; the join makes Transactions.Type
            // and TransactionDate available for filtering while Select keeps only Movements
            // columns.
            var movementsQuery = Movement.NewQuery()
                .Select("Movements.*").Join("Transactions", "Transactions.Id", "Movements.TransactionId", "=")
                .Where("Transactions.Type", "<>", TransactionType.Sale)
                .WithRelation(nameof(Movement.Account))
                .WithRelation($"{nameof(Movement.Transaction)}.{nameof(Transaction.User)}")
                .WithRelation($"{nameof(Movement.Transaction)}.{nameof(Transaction.Movements)}.{nameof(Movement.Account)}")
                .WithRelation($"{nameof(Movement.Transaction)}.{nameof(Transaction.Workstation)}")
                .WithRelation($"{nameof(Movement.Transaction)}.{nameof(Transaction.CancelsTransaction)}")
                .WithScope(PeriodScopeForMovements);

            Sales = salesQuery.Get().ToList();
            OtherMovements = movementsQuery.Get().ToList();

            // Agrupa
            PaymentGroups = GetPaymentGroups();
            SupplierGroups = GetSupplierGroups();
            OtherMovementsGroups = GetOtherMovementsGroups();

            // An empty property name tells INotifyPropertyChanged listeners that every property
            // may have changed, covering Sales, OtherMovements, HasAnyData and all groups at once.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Builds one OR branch per period, each requiring the sale's register to match and the
        /// transaction date to lie in the window that excludes StartingDate and includes
        /// EndingDate; with a start of 100 and an end of 200, dates 101 to 200 match and 100 does
        /// not.
        /// </summary>
        private void PeriodScopeForSales(QueryScope q)
        {
            q.Where(a => {
                foreach(var period in Periods)
                    a.OrWhere(c => c.Where("Sales.CashRegisterId", period.CashRegister.Id)
                        .Where("Transactions.TransactionDate", "<=", period.EndingDate)
                        .When(period.StartingDate.HasValue, b => b.Where("Transactions.TransactionDate", ">", period.StartingDate)));
                return a;
            });
        }
        /// <summary>
        /// Same window as for sales, but matched on the movement's account against the period's
        /// cash account instead of the register id.
        /// </summary>
        private void PeriodScopeForMovements(QueryScope q)
        {
            q.Where(a => {
                foreach(var period in Periods)
                    a.OrWhere(c => c.Where("Movements.AccountId", period.CashRegister.CashAccountId)
                        .Where("Transactions.TransactionDate", "<=", period.EndingDate)
                        .When(period.StartingDate.HasValue, b => b.Where("Transactions.TransactionDate", ">", period.StartingDate)));
                return a;
            });
        }
        /// <summary>
        /// Flags a sale that edits or cancels a transaction dated at or before its period's start,
        /// for example a period starting at 100 and a cancelled transaction at 100 or 90; an edited
        /// sale's transaction takes precedence over CancelsTransaction.
        /// </summary>
        private bool IsAmmendmentOfPreviousPeriod(Sale sale)
        {
            var cancelsTransaction = sale.EditedSale?.Transaction ?? sale.Transaction.CancelsTransaction;
            if (cancelsTransaction != null)
            {
                // Only the first period for the sale's register is consulted, so when several
                // periods share a register the others' start dates are ignored; a sale whose
                // register has no period is never flagged.
                var period = Periods.FirstOrDefault(p => p.CashRegister.Id == sale.CashRegisterId);
                if (period != null)
                {
                    // The period starts after StartingDate, so a transaction dated at it belongs to
                    // the previous one. A null StartingDate makes this comparison false, so nothing
                    // is ever flagged against an open-ended first period.
                    if (cancelsTransaction.TransactionDate <= period.StartingDate)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Movement counterpart of the check above, matching the period by cash account and using
        /// only the transaction's CancelsTransaction.
        /// </summary>
        private bool IsAmmendmentOfPreviousPeriod(Movement movement)
        {
            var cancelsTransaction = movement.Transaction.CancelsTransaction;
            if (cancelsTransaction != null)
            {
                var period = Periods.FirstOrDefault(p => p.CashRegister.CashAccountId == movement.AccountId);
                if (period != null)
                {
                    if (cancelsTransaction.TransactionDate <= period.StartingDate)
                        return true;
                }
            }
            return false;
        }
        private IReadOnlyList<PaymentGroup> GetPaymentGroups()
        {
            var groups = new Dictionary<PaymentGroupKey, PaymentGroup>();
            foreach (var sale in Sales)
            {
                foreach (var payment in sale.SalePayments)
                {
                    var account = payment.Movement.Account;
                    var isAmmendmentOfPreviousPeriod = IsAmmendmentOfPreviousPeriod(sale);
                    // A null key from Create drops the payment from every group; payments with
                    // equal keys share one group created on first sight.
                    if (PaymentGroupKey.Create(account, isAmmendmentOfPreviousPeriod) is PaymentGroupKey key)
                    {
                        if (!groups.TryGetValue(key, out var group))
                            groups.Add(key, group = key.CreateGroup());
                        group.AddSale(sale, payment);
                    }
                }
            }
            // Groups are ordered by type, then by account name, with account-less groups sorting
            // by a null name.
            return groups.Values.OrderBy(g => g.Type).ThenBy(g => g.Account?.Name).ToList();
        }
        private IReadOnlyList<SupplierGroup> GetSupplierGroups()
        {
            var groups = new Dictionary<SupplierGroupKey, SupplierGroup>();
            foreach (var sale in Sales)
            {
                foreach (var saleLine in sale.SaleLines)
                {
                    var account = saleLine.Movement.Account;
                    var isAmmendmentOfPreviousPeriod = IsAmmendmentOfPreviousPeriod(sale);
                    // With GroupByCompetence off, competence is null for every line, so lines
                    // differing only by competence fall into the same group.
                    var competence = GroupByCompetence ? sale.Competence : null;
                    if (SupplierGroupKey.Create(account, competence, isAmmendmentOfPreviousPeriod) is SupplierGroupKey key)
                    {
                        if (!groups.TryGetValue(key, out var group))
                            groups.Add(key, group = key.CreateGroup());
                        group.AddSale(sale, saleLine);
                    }
                }
            }
            return groups.Values.OrderBy(g => g.Type).ThenBy(g => g.Account?.Name).ToList();
        }
        private IReadOnlyList<OtherMovementsGroup> GetOtherMovementsGroups()
        {
            var groups = new Dictionary<OtherMovementsGroupKey, OtherMovementsGroup>();
            foreach (var movement in OtherMovements)
            {
                var isAmmendmentOfPreviousPeriod = IsAmmendmentOfPreviousPeriod(movement);
                if (OtherMovementsGroupKey.Create(movement.Account, isAmmendmentOfPreviousPeriod) is OtherMovementsGroupKey key)
                {
                    if (!groups.TryGetValue(key, out var group))
                        groups.Add(key, group = key.CreateGroup());
                    group.AddMovement(movement);
                }
            }
            // Unlike the payment and supplier groups, these are returned without any sorting.
            return groups.Values.ToList();
        }
    }

    /// <summary>
    /// Collects movements sharing one type and account and keeps a running sum of their amounts.
    /// </summary>
    public class OtherMovementsGroup
    {
        private readonly List<Movement> movements = new();

        public OtherMovementsGroupType Type { get; }
        public Account? Account { get; }

        public OtherMovementsGroup(OtherMovementsGroupType type, Account? account)
        {
            Type = type;
            Account = account;
        }

        /// <summary>
        /// Sum of the Amount of each movement added so far; it starts at zero for an empty group.
        /// </summary>
        public decimal Total { get; private set; }
        public IReadOnlyList<Movement> Movements => this.movements;

        public void AddMovement(Movement movement)
        {
            this.movements.Add(movement);
            Total += movement.Amount;
        }

        /// <summary>
        /// With a predicate, FindAll returns a new filtered list; without one, the group's own list
        /// is returned.
        /// </summary>
        public IEnumerable<Movement> GetMovements(Predicate<Movement>? predicate = null)
        {
            if (predicate != null)
                return this.movements.FindAll(predicate);
            return this.movements;
        }
    }
    /// <summary>
    /// Collects sale and payment pairs sharing one type and account, keeping the sale so each
    /// payment can be traced back to it.
    /// </summary>
    public class PaymentGroup
    {
        private readonly List<(Sale sale, SalePayment payment)> sales = new();

        public PaymentGroupType Type { get; }
        public Account? Account { get; }

        public PaymentGroup(PaymentGroupType type, Account? account = null)
        {
            Type = type;
            Account = account;
        }

        public decimal Total { get; private set; }
        public IReadOnlyList<(Sale sale, SalePayment payment)> Sales => this.sales;

        public void AddSale(Sale sale, SalePayment payment)
        {
            this.sales.Add((sale, payment));
            // Only the payment's amount counts toward the total, not the whole sale's value,
            // because one sale can contribute several payments to different groups.
            Total += payment.Amount;
        }
        /// <summary>
        /// Yields lazily, so the predicate runs during enumeration and sees any pairs added before
        /// iteration reaches them.
        /// </summary>
        public IEnumerable<SalePayment> GetPayments(Predicate<SalePayment>? predicate = null)
        {
            foreach (var (sale, payment) in this.Sales)
            {
                if (predicate == null || predicate(payment))
                    yield return payment;
            }
        }
    }
}
