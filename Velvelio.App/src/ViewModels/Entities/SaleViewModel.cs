/*
 * Adapts a sale for display and for ITransactionDocument. It flattens fields from the sale and its
 * transaction, user, client and cash register into read-only properties, and wraps the sale's
 * lines and payments. Related view models are created on first read and cached in private fields,
 * so they keep the state from that moment. Payments receive this instance as their parent, while
 * lines are created without one.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Details;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Entities
{
    public class SaleViewModel : EntityViewModel<Sale>, ITransactionDocument
    {
        /// <summary>
        /// Lazy caches filled by the properties below; null means not built yet.
        /// </summary>
        private UserViewModel user;
        private ClientViewModel client;
        private TransactionViewModel transaction;
        private List<DebtViewModel> linkedDebtPayments;
        private List<DebtViewModel> linkedDebtLines;
        private List<DepositViewModel> linkedDepositPayments;
        public SaleViewModel(Sale model) : base(model)
        {
            // Select is deferred, so each enumeration of SalePayments or SaleLines creates new
            // view model instances. Payments get this sale as their parent so they do not rebuild
            // it.
            this.SalePayments = model.SalePayments.Select(m => new SalePaymentViewModel(m, this));
            this.SaleLines = model.SaleLines.Select(m => new SaleLineViewModel(m));
        }

        public UserViewModel User => user ??= new UserViewModel(Model.Transaction.User);
        public DateTime CreatedAt => Model.CreatedAt;
        public DateTime UpdatedAt => Model.UpdatedAt;
        /// <summary>
        /// True only when the update time is strictly later than creation; equal timestamps count
        /// as never updated.
        /// </summary>
        public bool WasUpdated => Model.UpdatedAt > Model.CreatedAt;
        public string Reference => Model.Reference;
        /// <summary>
        /// New vehicles show an award icon with "Referencia"; all others show a car icon with
        /// "Dominio".
        /// </summary>
        public IconChar ReferenceIcon => IsNewVehicle ? IconChar.Award : IconChar.Car;
        public string ReferenceLabel => IsNewVehicle ? "Referencia" : "Dominio";
        public string OperationKind => Model.OperationKind?.Name;
        public string Competence => Model.Competence?.Name;
        public string CashRegister => Model.CashRegister.Name;
        public ClientViewModel Client => this.client ??= new ClientViewModel(Model.Client, Model.ClientName);
        public string Workstation => Model.Transaction.Workstation.Name;
        public long TransactionId => Model.TransactionId;
        public long? VoidedByTransactionId => Model.Transaction.VoidedByTransactionId;
        public bool TransactionIsVoid => Transaction.TransactionIsVoid;
        public bool TransactionIsCancellation => Transaction.TransactionIsCancellation;
        /// <summary>
        /// Both tooltips yield an empty string rather than null when their flag is false, so bound
        /// tooltips show nothing.
        /// </summary>
        public string VoidedByTransactionTooltip => TransactionIsVoid ? $"Trámite anulado por medio de la transacción #{Transaction.Model.VoidedByTransactionId}" : "";
        public string CancellationTransactionTooltip => TransactionIsCancellation ? $"Transacción de anulación (Cancela al trámite #{Transaction.Model.CancelsTransaction?.Id})" : "";
        public decimal Amount => Model.Amount;
        public bool AmountIsNegative => Amount < 0;
        public decimal CashReceivedAmount => Model.CashReceivedAmount;
        public decimal CashChangeGivenAmount => Model.CashChangeGivenAmount;
        public bool HasCashReceivedAmount => CashReceivedAmount != 0;
        public bool HasCashChangeGivenAmount => HasCashReceivedAmount;
        public bool IsNewVehicle => Model.IsNewVehicle;
        public IEnumerable<SaleLineViewModel> SaleLines { get; }
        public IEnumerable<SalePaymentViewModel> SalePayments { get; }
        public TransactionViewModel Transaction => transaction ??= new TransactionViewModel(Model.Transaction);
        /// <summary>
        /// For example, TransactionId 42 gives "#42".
        /// </summary>
        public string DisplayId => "#" + Model.TransactionId;
        public string Description => Model.Transaction.Description;
        public string Notes => Model.Transaction.Notes;

        /// <summary>
        /// Debts paid with this sale are the debt-type payments that have a Debt. They are wrapped
        /// once and cached as a list.
        /// </summary>
        public IEnumerable<DebtViewModel> LinkedDebtPayments
            => linkedDebtPayments ??= Model.SalePayments
                .Where(line => line.Type == SalePaymentType.Debt)
                .Where(line => line.Debt != null)
                .Select(line => new DebtViewModel(line.Debt))
                .ToList();

        /// <summary>
        /// Debts settled by this sale's debt-payment lines, using the same filtering and caching as
        /// LinkedDebtPayments.
        /// </summary>
        public IEnumerable<DebtViewModel> LinkedDebtLines
            => linkedDebtLines ??= Model.SaleLines
                .Where(line => line.Type == SaleLineType.DebtPayment)
                .Where(line => line.Debt != null)
                .Select(line => new DebtViewModel(line.Debt))
                .ToList();

        /// <summary>
        /// Deposit-type payments that carry a Deposit, wrapped once and cached like the debt lists.
        /// </summary>
        public IEnumerable<DepositViewModel> LinkedDepositPayments
        {
            get
            {
                if (linkedDepositPayments == null)
                {
                    linkedDepositPayments = Model.SalePayments
                    .Where(p => p.Type == SalePaymentType.Deposit)
                    .Where(p => p.Deposit != null)
                    .Select(p => new DepositViewModel(p.Deposit))
                    .ToList();
                }
                return linkedDepositPayments;
            }
        }

        public string DocumentImage => "/Resources/Receipt96.png";
        public string DocumentDisplayName => $"Trámite #{Model.TransactionId}";
        /// <summary>
        /// Each read creates a new command; executing it opens the sale details for this model.
        /// </summary>
        public IRelayCommand OpenDocumentCommand => new RelayCommand(
            () => Ioc.Default.GetRequiredService<INavigationService>().Navigate<SaleDetailsViewModel>(Model)
        );
        public DateTime DocumentCreatedAt => Model.CreatedAt;
    }
}
