/*
 * Dashboard card for suppliers. Load fetches each supplier with its account, orders the wrapped
 * view models by current balance with the largest first, and sums the balances into Total. Title
 * and Subtitle stay at their initial text. One command opens the supplier settlement hub. The
 * other opens the transaction list of the income account.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using Velvelio.App.ViewModels.Masters;
using Velvelio.Database.Eloquent;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Main
{
    public class SuppliersCard : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {

        private readonly INavigationService navigationService;

        public decimal Total { get; private set; } = 0;
        public IRelayCommand OpenSettlementCommand { get; private set; }
        public IRelayCommand OpenIncomesAccountCommand { get; private set; }
        public IReadOnlyList<SupplierViewModel> SuppliersList { get; private set; } = new List<SupplierViewModel>();
        public string Title { get; private set; } = "Organismos";
        public string Subtitle { get; private set; } = "Importes sin liquidar";

        public SuppliersCard(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            OpenSettlementCommand = new RelayCommand(OpenSettlement);
            OpenIncomesAccountCommand = new RelayCommand(OpenIncomesAccount);
        }

        public void Load()
        {
            SuppliersList = Supplier.Select(new string[] { "Suppliers.*" })
                .WithRelation(nameof(Supplier.Account))
                .Get().Select(b => new SupplierViewModel(b)).OrderByDescending(e => e.CurrentBalanceAmount).ToList();
            // The total is summed from the same wrapped values shown in the list, so the card
            // total and the rows agree.
            Total = SuppliersList.Sum(b => b.CurrentBalanceAmount);
            OnPropertyChanged(nameof(SuppliersList));
            OnPropertyChanged(nameof(Total));
        }

        private void OpenSettlement() =>
            navigationService.Navigate<HubSupplierSettlementViewModel>();

        private void OpenIncomesAccount()
        {
            // The income account is fetched on each click rather than during Load, so navigation
            // receives the account as stored at that moment.
            Account incomeAccount = Account.GetIncomeAccount();
            navigationService.Navigate<AccountTransactionsMasterViewModel>(incomeAccount);
        }
    }
}
