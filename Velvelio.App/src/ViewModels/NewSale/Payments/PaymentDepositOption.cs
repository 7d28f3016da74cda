/*
 * Offers customer deposits as a payment choice for the sale being built. It keeps one lazily
 * loaded, client-filtered list that every deposit line picks from. Deposits chosen on a line are
 * held in a selection set and kept out of the cached list, and they go back into it when
 * deselected. Changing the sale's client, or a change message about the current client's deposits,
 * drops the cache. Selected deposits that no longer qualify are released and announced through
 * DepositInvalidationRequested. SetFixUpSale registers the amounts an existing sale already took
 * from each deposit, so those deposits stay listed while that sale is edited.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using SqlKata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentDepositOption : ObservableRecipient, IPaymentOption, IEquatable<IPaymentOption>, IDepositsListContext, IRecipient<EntityChangedMessage<Deposit>>
    {
        public string Label => "Depósito";
        public IconChar Icon => IconChar.MoneyCheckAlt;

        public event EventHandler DepositsListChanged;
        public event EventHandler<DepositInvalidationEventArgs> DepositInvalidationRequested;

        /// <summary>
        /// Deposits currently chosen on some line. Each is kept out of DepositsList so it is not
        /// offered again to other lines.
        /// </summary>
        private readonly HashSet<DepositViewModel> selectedDeposits = new();
        /// <summary>
        /// Maps a deposit Id to the amount an edited sale already took from it. Both the query and
        /// FixUpDeposit read it.
        /// </summary>
        private readonly Dictionary<long, decimal> fixUps = new();
        private readonly ISaleContext saleContext;
        /// <summary>
        /// Null means stale: the next read of DepositsList reloads it from the database.
        /// </summary>
        private List<DepositViewModel> cachedDepositsList;

        public PaymentDepositOption(ISaleContext saleContext)
        {
            this.saleContext = saleContext;
            // Client changes must reach this option so that selections belonging to another client
            // can be dropped.
            this.saleContext.ClientChanged += Context_ClientChanged;
        }

        /// <summary>
        /// Replaces all fix-ups with the deposit payments of the given sale, or just clears them
        /// for null, then forces a reload. Dictionary.Add throws if the sale has two payments on
        /// the same deposit.
        /// </summary>
        public void SetFixUpSale(Sale sale)
        {
            fixUps.Clear();
            if (sale != null)
            {
                foreach (SalePayment salePayment in sale.SalePayments.Where(s => s.Deposit != null))
                {
                    fixUps.Add(salePayment.Deposit.Id, salePayment.Amount);
                }
            }
            cachedDepositsList = null;
            DepositsListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dropping the cache makes the next read query for the new client.
        /// </summary>
        private void Context_ClientChanged(object sender, EventArgs e)
        {
            cachedDepositsList = null;
            ClientViewModel currentClient = saleContext.Client;
            // Iterates a copy because the set is modified inside the loop.
            foreach (DepositViewModel selectedDeposit in selectedDeposits.ToList())
            {
                // A selection whose client differs from the new one is released, and its line is
                // asked to drop it.
                if (selectedDeposit.Client != currentClient)
                {
                    selectedDeposits.Remove(selectedDeposit);
                    OnDepositInvalidationRequested(selectedDeposit);
                }
            }
            OnDepositsListChanged();
        }

        public IPaymentDetails ToLineDetails(PaymentViewModel lineViewModel)
            => new PaymentDepositDetails(this, lineViewModel, this, saleContext);

        /// <summary>
        /// Builds details that are already bound to a chosen deposit.
        /// </summary>
        public IPaymentDetails ToLineDetails(PaymentViewModel lineViewModel, DepositViewModel depositVM)
            => new PaymentDepositDetails(this, lineViewModel, this, saleContext) { Deposit = depositVM };

        public IPaymentDetails ToLineDetails(PaymentViewModel lineViewModel, Deposit deposit)
            => ToLineDetails(lineViewModel, GetDepositViewModel(deposit));

        /// <summary>
        /// Reuses the listed view model for the same model, so the line and the list share one
        /// instance. Reading DepositsList here loads it if it is stale. A deposit missing from the
        /// list, such as one already selected, gets a fresh view model.
        /// </summary>
        private DepositViewModel GetDepositViewModel(Deposit deposit)
            => DepositsList.FirstOrDefault(d => d.Model == deposit) ?? new DepositViewModel(deposit);

        /// <summary>
        /// Every deposit option equals every other one, and the constant hash keeps GetHashCode
        /// consistent with that.
        /// </summary>
        public bool Equals(IPaymentOption other) => other is PaymentDepositOption;

        public override bool Equals(object obj) => obj is PaymentDepositOption;
        public override int GetHashCode() => 0;

        /// <summary>
        /// Joins each deposit to its account and keeps those whose account balance is below zero
        /// for the given client, plus every fix-up deposit whatever its balance or client. The
        /// results are wrapped in new view models with their fix-up amounts applied.
        /// </summary>
        private List<DepositViewModel> LoadDepositsList(Client client)
        {
            return Deposit.NewQuery()
                .Select("Deposits.*")
                .Join("Accounts", "Accounts.Id", "Deposits.AccountId")
                .Where("Accounts.BalanceAmount", "<", 0)
                .Where("ClientId", client?.Id)
                .OrWhereIn("Deposits.Id", fixUps.Keys)
                .Get()
                .Select(m => new DepositViewModel(m))
                .Select(d => FixUpDeposit(d)).ToList();
        }

        /// <summary>
        /// Mutates and returns the same instance. A deposit without a fix-up keeps its current
        /// FixUpAmount.
        /// </summary>
        private DepositViewModel FixUpDeposit(DepositViewModel deposit)
        {
            if (fixUps.TryGetValue(deposit.Model.Id, out decimal amount))
            {
                deposit.FixUpAmount = amount;
            }
            return deposit;
        }

        /// <summary>
        /// Orders by client Id, with a missing client sorting as 0. List.Sort is not stable, so
        /// deposits of the same client may come out in any order.
        /// </summary>
        private static void SortList(List<DepositViewModel> list)
        {
            list.Sort((a, b) => a.Model.ClientId.GetValueOrDefault().CompareTo(b.Model.ClientId.GetValueOrDefault()));
        }

        /// <summary>
        /// Lazy cache: on a miss it loads, reconciles against the current selection, sorts and
        /// stores the list. Later reads cost nothing until something sets the cache back to null.
        /// </summary>
        public IReadOnlyList<DepositViewModel> DepositsList
        {
            get
            {
                if (cachedDepositsList != null)
                {
                    return cachedDepositsList;
                }
                // With no client in the context, the list is loaded for a null client.
                Client client = saleContext.Client?.Model;
                List<DepositViewModel> newList = LoadDepositsList(client);
                // Must run before caching, so selected deposits are not listed and vanished ones
                // are released.
                InvalidateSelectedDeposits(newList);
                SortList(newList);
                cachedDepositsList = newList;
                return newList;
            }
        }

        /// <summary>
        /// Handles each selected deposit in turn. If the reloaded list lacks it (by
        /// DepositViewModel equality), the selection is dropped and an invalidation is raised.
        /// Otherwise it is taken out of the new list so it stays hidden.
        /// </summary>
        private void InvalidateSelectedDeposits(List<DepositViewModel> newList)
        {
            foreach (DepositViewModel selectedDeposit in selectedDeposits.ToList())
            {
                if (!newList.Contains(selectedDeposit))
                {
                    selectedDeposits.Remove(selectedDeposit);
                    OnDepositInvalidationRequested(selectedDeposit);
                }
                else
                {
                    newList.Remove(selectedDeposit);
                }
            }
        }

        private void OnDepositInvalidationRequested(DepositViewModel deposit)
            => DepositInvalidationRequested?.Invoke(this, new DepositInvalidationEventArgs(deposit));

        private void OnDepositsListChanged()
            => DepositsListChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Marks a deposit as used by a line and hides it from the cached list. The sale then
        /// follows the deposit's client, and the client name and reference are filled only where
        /// they are still blank.
        /// </summary>
        public void DepositSelected(DepositViewModel deposit)
        {
            FixUpDeposit(deposit);
            // Only a first-time add changes the list, so selecting the same deposit again raises
            // nothing.
            if (selectedDeposits.Add(deposit) && cachedDepositsList != null)
            {
                cachedDepositsList.Remove(deposit);
                OnDepositsListChanged();
            }
            if (saleContext.Client != deposit.Client)
            {
                saleContext.Client = deposit.Client;
            }
            if (string.IsNullOrWhiteSpace(saleContext.ClientName))
            {
                saleContext.ClientName = deposit.Model.ClientName ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(saleContext.Reference))
            {
                saleContext.Reference = deposit.Model.Reference ?? string.Empty;
            }
        }

        /// <summary>
        /// Puts the deposit back at the end of the cached list without re-sorting. It regains its
        /// sorted place after the next reload.
        /// </summary>
        public void DepositDeselected(DepositViewModel deposit)
        {
            if (selectedDeposits.Remove(deposit) && cachedDepositsList != null)
            {
                cachedDepositsList.Add(deposit);
                OnDepositsListChanged();
            }
        }

        /// <summary>
        /// Reloads only for changes to the current client's deposits. With no client both sides are
        /// null, so changes to deposits without a client also match. Messages arrive only while the
        /// option is active.
        /// </summary>
        public void Receive(EntityChangedMessage<Deposit> message)
        {
            if (message.Entity.ClientId == saleContext.Client?.Model?.Id)
            {
                cachedDepositsList = null;
                OnDepositsListChanged();
            }
        }
    }
}
