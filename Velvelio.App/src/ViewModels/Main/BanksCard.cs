/*
 * Dashboard card view model that summarises bank accounts. Load queries the banks with their
 * accounts and deposit amounts and wraps each one in a BankViewModel, sorted by balance. From that
 * list it derives totals, a title, a subtitle counting the last 30 days of transactions, and
 * visibility flags. Bound views see new values only after Load raises its change notifications, so
 * until Load runs every property keeps its empty-state default. The command navigates to the bank
 * transfer hub.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using Velvelio.Database.Eloquent;
using SqlKata.Execution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Main
{
    public class BanksCard : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private readonly INavigationService navigationService;
        
        public decimal Total { get; private set; } = 0;
        public decimal DepositsTotal { get; private set; } = 0;
        /// <summary>
        /// Computed from BanksList, so it changes only when Load replaces the list and announces
        /// this property.
        /// </summary>
        public bool ShowBanksList { get => BanksList.Count > 1; }
        public bool ShowDepositsTotal { get; private set; } = false;
        public IRelayCommand OpenBankTransferCommand { get; private set; }
        public IReadOnlyList<BankViewModel> BanksList { get; private set; } = new List<BankViewModel>();
        public string Title { get; private set; } = "Total en bancos";
        public string Subtitle { get; private set; } = "Sin cuentas bancarias";

        public BanksCard(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            OpenBankTransferCommand = new RelayCommand(OpenBankTransfer);
        }

        public void Load()
        {
            // The wrapped banks are ordered by current balance, so the largest balance comes first
            // in the list.
            BanksList = Bank.Select(new string[] { "Banks.*" }).WithScope(Bank.DepositsAmountScope)
                .WithRelation(nameof(Bank.Account))
                .Get().Select(b => new BankViewModel(b)).OrderByDescending(e => e.CurrentBalanceAmount).ToList();
            Total = BanksList.Sum(b => b.CurrentBalanceAmount);
            DateTime dateFrom = DateTime.Today.AddDays(-30);
            // Counts joined rows dated from 30 days before today, restricted to movements on
            // bank-type accounts. A transaction with movements on two bank accounts yields two
            // rows and is counted twice.
            int transactionsCount =
                Transaction.NewQuery().Where("TransactionDate", ">=", dateFrom)
                .Join("Movements", "Movements.TransactionId", "Transactions.Id", "=", "inner join" )
                .Join("Accounts", "Movements.AccountId", "Accounts.Id", "=", "inner join")
                .Where("Accounts.Type", AccountType.BankAccount)
                .Count<int>();
            // Singular title only for exactly one bank; zero banks keep the plural form.
            Title = BanksList.Count == 1 ? "Total en banco" : "Total en bancos";
            Subtitle = transactionsCount switch
            {
                1 => $"{transactionsCount} transacción en 30 días",
                0 => $"Sin transacciones en 30 días",
                _ => $"{transactionsCount} transacciones en 30 días",
            };
            DepositsTotal = BanksList.Sum(b => b.DepositsAmount);
            int banksWithDepositsCount = BanksList.Count(b => b.DepositsAmount != 0);
            // Example: three banks where only one has deposits gives false. A single bank, whose
            // list is hidden, gives true, and so does an empty list.
            ShowDepositsTotal = banksWithDepositsCount > 1 || !ShowBanksList;

            // The setters raise no notifications themselves, so every value changed above is
            // announced here. ShowBanksList is included because it is computed from BanksList.
            OnPropertyChanged(nameof(BanksList));
            OnPropertyChanged(nameof(Total));
            OnPropertyChanged(nameof(DepositsTotal));
            OnPropertyChanged(nameof(ShowBanksList));
            OnPropertyChanged(nameof(ShowDepositsTotal));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Subtitle));
        }

        private void OpenBankTransfer()
        {
            navigationService.Navigate<HubBankTransferViewModel>();
        }
    }
}
