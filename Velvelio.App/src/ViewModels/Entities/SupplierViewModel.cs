/*
 * Exposes a supplier's basic data, its account balance with the sign flipped for display, and its
 * settlement period as the shared view model. It also has a command that opens the account's
 * transaction list.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Masters;
using System;

namespace Velvelio.App.ViewModels.Entities
{
    public class SupplierViewModel : EntityViewModel<Supplier>
    {
        public DateTime CreatedAt => Model.CreatedAt;
        public DateTime UpdatedAt => Model.UpdatedAt;
        public string Name => Model.Name;
        /// <summary>
        /// The account balance is negated, so -1200 in the account shows as 1200, and a positive
        /// account balance shows as negative.
        /// </summary>
        public decimal CurrentBalanceAmount => -Model.Account.BalanceAmount;
        public bool CurrentBalanceAmountIsNegative => CurrentBalanceAmount < 0;

        /// <summary>
        /// Each read creates a new command bound to the supplier's account.
        /// </summary>
        public IRelayCommand OpenAccountCommand => new RelayCommand(
            () => Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(this.Model.Account)
        );

        public SupplierViewModel(Supplier model) : base(model)
        {
            
        }
        public SettlementPeriodViewModel SettlementPeriod => SettlementPeriodViewModel.Find(this.Model.SettlementPeriod);
    }
}
