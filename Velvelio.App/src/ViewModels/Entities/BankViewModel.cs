/*
 * Wraps a Bank entity for display. It exposes the bank's fields, its linked account's balance and
 * its deposits, with sign flags the view can bind to, and a command that opens the account's
 * transaction list.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Masters;

namespace Velvelio.App.ViewModels.Entities
{
    public class BankViewModel : EntityViewModel<Bank>
    {
        public DateTime CreatedAt => Model.CreatedAt;
        public DateTime UpdatedAt => Model.UpdatedAt;

        public string Name => Model.Name;

        public string Cbu => Model.Cbu;

        public string Notes => Model.Notes;

        public decimal CurrentBalanceAmount => Model.Account.BalanceAmount;
        public bool CurrentBalanceAmountIsNegative => CurrentBalanceAmount < 0;

        public decimal DepositsAmount => Model.DepositsAmount;
        public bool HasDeposits => DepositsAmount != 0;
        public bool DepositsAmountIsNegative => DepositsAmount < 0;

        public BankViewModel(Bank model) : base(model) { }

        /// <summary>
        /// A new command is built on each read. The navigation service is resolved only when the
        /// command runs, and the bank's Account is passed to the transactions master page as its
        /// navigation parameter.
        /// </summary>
        public IRelayCommand OpenAccountCommand => new RelayCommand(() => Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(Model.Account));
    }
}
