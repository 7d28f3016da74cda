/*
 * Acts as the single "pay an existing debt" choice in the line picker and as the list context
 * shared by every debt line. It loads the current client's debts whose account has a positive
 * balance and caches the result. It also keeps a set of debts claimed by lines, takes claimed
 * debts out of the cached list and puts them back when they are released. Client changes, debt
 * change messages and editing a previous sale clear the cache or drop selections, then raise
 * DebtsListChanged or DebtInvalidationRequested so the details update. While a sale is being
 * edited, the price of each of its debt lines is stored by debt id and applied to that debt when
 * it is loaded or selected.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class LineDebtOption : ObservableRecipient, ILineOption, IEquatable<ILineOption>, IDebtsListContext, IRecipient<EntityChangedMessage<Debt>>
    {
        private readonly ISaleContext saleContext;
        public event EventHandler<DebtInvalidationEventArgs> DebtInvalidationRequested;

        public string Label => "Pago de deuda existente";

        public IconChar Icon => IconChar.WeightHanging;

        public string Group => "";

        public event EventHandler DebtsListChanged;
        private readonly HashSet<DebtViewModel> selectedDebts = new HashSet<DebtViewModel>();
        /// <summary>
        /// Maps a debt id to the price paid on that debt in the sale being edited.
        /// </summary>
        private readonly Dictionary<long, decimal> fixUps = new Dictionary<long, decimal>();

        public LineDebtOption(ISaleContext saleContext)
        {
            this.saleContext = saleContext;
            this.saleContext.ClientChanged += Context_ClientChanged;
        }

        public void SetFixUpSale(Sale sale)
        {
            // Dictionary.Add throws if the sale has two lines for the same debt.
            fixUps.Clear();
            if (sale != null)
            {
                foreach(var saleLine in sale.SaleLines.Where(s => s.Debt != null))
                {
                    fixUps.Add(saleLine.Debt.Id, saleLine.Price);
                }
            }
            // Dropping the cache makes the next read of DebtsList query again with the new fix-up
            // ids.
            cachedDebtList = null;
            DebtsListChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Context_ClientChanged(object sender, EventArgs e)
        {
            cachedDebtList = null;
            var client = this.saleContext.Client;
            // ToList copies the set so it can be edited inside the loop; selected debts of another
            // client are dropped and their lines told to clear.
            foreach (var debt in this.selectedDebts.ToList())
            {
                if (debt.Client != client)
                {
                    this.selectedDebts.Remove(debt);
                    OnDebtInvalidationRequested(debt);
                }
            }
            OnDebtsListChanged();
        }

        public bool Equals(ILineOption other)
        {
            // Every LineDebtOption equals every other, matching the constant hash code below, so
            // all debt options count as one choice.
            return other is LineDebtOption;
        }

        public void SavePinnedState(UserPrefs userPrefs, bool isPinned)
        {
            userPrefs.PinDebtPayment = isPinned;
        }

        public ILineDetails ToLineDetails(LineViewModel lineViewModel)
        {
            return new LineDebtDetails(this, lineViewModel, this);
        }
        public ILineDetails ToLineDetails(LineViewModel lineViewModel, DebtViewModel debtVM)
        {
            var details = new LineDebtDetails(this, lineViewModel, this);
            details.Debt = debtVM;
            return details;
        }
        public ILineDetails ToLineDetails(LineViewModel lineViewModel, Debt debt)
        {
            return ToLineDetails(lineViewModel, new DebtViewModel(debt));
        }
        public override bool Equals(object obj) => obj is LineDebtOption;
        public override int GetHashCode() => 0;

        private DebtViewModel FixupDebt(DebtViewModel debt)
        {
            // Sets FixUpAmount only on debts paid in the sale being edited; other debts are
            // returned untouched.
            if (fixUps.TryGetValue(debt.Model.Id, out var balance))
            {
                debt.FixUpAmount = balance;
            }
            return debt;
        }

        private List<DebtViewModel> LoadDebtsList(Client client)
        {
            return Debt.NewQuery()
                .Select("Debts.*")
                .Join("Accounts", "Accounts.Id", "Debts.AccountId")
                .Where("Accounts.BalanceAmount", ">", 0)
                .Where("ClientId", client?.Id)
                .OrWhereIn("Debts.Id", fixUps.Keys)
                .Get()
                .Select(m => new DebtViewModel(m))
                .Select(d => FixupDebt(d))
                .ToList();
        }

        private static void SortList(List<DebtViewModel> list)
        {
            list.Sort((a, b) =>
            {
                // Orders by client id, with a null id treated as 0; List.Sort is not stable, so
                // debts of the same client have no set order.
                return (a.Model.ClientId ?? 0).CompareTo(b.Model.ClientId ?? 0);
            });
        }

        private List<DebtViewModel> cachedDebtList;
        public IReadOnlyList<DebtViewModel> DebtsList
        {
            get
            {
                // The list is built at most once between invalidations; every invalidation sets
                // the cache back to null.
                if(cachedDebtList != null)
                {
                    return cachedDebtList;
                }
                // Client may be unset, in which case a null client is passed to the query.
                var client = saleContext.Client?.Model;
                var newList = LoadDebtsList(client);
                // Pruning runs before caching, so the cached list never holds a debt that a line
                // already claims.
                InvalidateSelectedDebts(newList);
                SortList(newList);
                cachedDebtList = newList;
                return newList;
            }
        }

        private void InvalidateSelectedDebts(List<DebtViewModel> newList)
        {
            foreach(var s in selectedDebts.ToList())
            {
                // A claimed debt missing from the fresh result is released and its line asked to
                // clear; a claimed debt still present is kept out of the offered list.
                if (!newList.Contains(s))
                {
                    selectedDebts.Remove(s);
                    OnDebtInvalidationRequested(s);
                }
                else
                {
                    newList.Remove(s);
                }
            }
        }

        protected void OnDebtsListChanged()
        {
            DebtsListChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnDebtInvalidationRequested(DebtViewModel debt)
        {
            DebtInvalidationRequested?.Invoke(this, new DebtInvalidationEventArgs(debt));
        }

        public void DebtSelected(DebtViewModel debt)
        {
            FixupDebt(debt);
            // HashSet.Add returns false for a debt already claimed, so the list is changed and
            // announced only once.
            if (selectedDebts.Add(debt))
            {
                if(cachedDebtList != null)
                {
                    cachedDebtList.Remove(debt);
                    OnDebtsListChanged();
                }
            }

            // Picking a debt switches the sale to that debt's client; the debt is already in the
            // claimed set and matches the new client, so the client-change handler would keep it.
            if (saleContext.Client != debt.Client)
            {
                this.saleContext.Client = debt.Client;
            }

            // Client name and reference are filled only when blank, so values already set are
            // never overwritten.
            if (string.IsNullOrWhiteSpace(this.saleContext.ClientName))
            {
                this.saleContext.ClientName = debt.Model.ClientName ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(this.saleContext.Reference))
            {
                saleContext.Reference = debt.Model.Reference ?? string.Empty;
            }
        }

        public void DebtDeselected(DebtViewModel debt)
        {
            // Only debts that were actually claimed go back into the cached list.
            if (selectedDebts.Remove(debt))
            {
                if (cachedDebtList != null)
                {
                    cachedDebtList.Add(debt);
                    OnDebtsListChanged();
                }
            }
        }

        public void Receive(EntityChangedMessage<Debt> message)
        {
            // Only changes to debts of the current client refresh the list; with no client set, a
            // debt whose ClientId is null also matches.
            if(message.Entity.ClientId == saleContext.Client?.Model?.Id)
            {
                cachedDebtList = null;
                OnDebtsListChanged();
            }
        }
    }
}
