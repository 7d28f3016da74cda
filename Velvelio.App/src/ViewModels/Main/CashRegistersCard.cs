/*
 * Dashboard card for cash registers. Load fetches every register with its cash account and sums
 * the account balances into Total. It lists the registers by name and builds a subtitle from
 * today's cash-account transaction count. The command opens the detail page directly when there is
 * exactly one register and the overview otherwise, so it depends on Load having filled
 * CashRegistersList.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.Database.Eloquent;
using SqlKata.Execution;
using System;
using System.Collections.Generic;
using System.Linq;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.CashReport;

namespace Velvelio.App.ViewModels.Main
{
    public class CashRegistersCard : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {

        private readonly INavigationService navigationService;

        public decimal Total { get; private set; } = 0;
        public IRelayCommand OpenCashOverviewCommand { get; private set; }
        public bool IsSingleCashRegister { get => CashRegistersList.Count == 1; }
        public IReadOnlyList<CashRegisterViewModel> CashRegistersList { get; private set; } = new List<CashRegisterViewModel>();
        public string Subtitle { get; private set; } = "Sin cajas registradoras";

        public CashRegistersCard(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            OpenCashOverviewCommand = new RelayCommand(OpenCashOverview);
        }

        public void Load()
        {
            IEnumerable<CashRegister> cashRegisters = CashRegister.NewQuery().WithRelation(nameof(CashRegister.CashAccount)).Get();
            // Reads the BalanceAmount of each register's CashAccount, which relies on the
            // WithRelation call above having loaded that related account.
            Total = cashRegisters.Sum(cr => cr.CashAccount.BalanceAmount);
            CashRegistersList = cashRegisters.OrderBy(cr => cr.Name).Select(c => new CashRegisterViewModel(c)).ToList();
            // DateTime.Today is midnight of the current day, so only transactions dated today
            // count. Rows are counted per movement on a cash account.
            int transactionsCount =
                Transaction.NewQuery().Where("TransactionDate", ">=", DateTime.Today)
                .Join("Movements", "Movements.TransactionId", "Transactions.Id", "=", "inner join")
                .Join("Accounts", "Movements.AccountId", "Accounts.Id", "=", "inner join")
                .Where("Accounts.Type", AccountType.CashAccount)
                .Count<int>();
            int cashRegistersCount = CashRegistersList.Count;
            string currentSubtitle = transactionsCount switch
            {
                1 => $"{transactionsCount} transacción hoy",
                0 => $"Sin transacciones hoy",
                _ => $"{transactionsCount} transacciones hoy",
            };
            // The register suffix is added only when there are transactions. For example, 3
            // transactions with 2 registers give "3 transacciones hoy en 2 cajas", and with one
            // register the text ends in " en caja".
            if (transactionsCount != 0)
            {
                currentSubtitle += cashRegistersCount == 1 ? " en caja" : $" en {cashRegistersCount} cajas";
            }
            Subtitle = currentSubtitle;
            OnPropertyChanged(nameof(CashRegistersList));
            OnPropertyChanged(nameof(Total));
            OnPropertyChanged(nameof(Subtitle));
            // IsSingleCashRegister is computed from the list, so it has to be announced again
            // after the list is replaced.
            OnPropertyChanged(nameof(IsSingleCashRegister));
        }

        private void OpenCashOverview()
        {
            // With zero registers this falls through to the overview, so CashRegistersList[0] is
            // read only when exactly one register exists.
            if (IsSingleCashRegister)
            {
                navigationService.Navigate<CashRegisterDetailsViewModel>(CashRegistersList[0].Model);
            } else
            {
                navigationService.Navigate<CashRegistersOverviewViewModel>();
            }
        }
    }
}
