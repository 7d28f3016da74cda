/*
 * Exposes an expense's fields and its account's BalanceBetweenDates figure, with two commands that
 * get the navigation service and open either the payment hub or the account's transaction list.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Hub;
using Velvelio.App.ViewModels.Masters;
using System;

namespace Velvelio.App.ViewModels.Entities {
    public class ExpenseViewModel : EntityViewModel<Expense> {
        public DateTime CreatedAt { get => Model.CreatedAt; }
        public DateTime UpdatedAt { get => Model.UpdatedAt; }
        public string Name => Model.Name;
        public string Code => Model.Code;
        public string Notes => Model.Notes;

        /// <summary>
        /// Uses the account's BalanceBetweenDates rather than BalanceAmount, which is what the
        /// payment method view model reads.
        /// </summary>
        public decimal CurrentBalanceAmount => Model.Account.BalanceBetweenDates;
        public bool CurrentBalanceAmountIsNegative => CurrentBalanceAmount < 0;

        #region CONSTRUCTOR
        public ExpenseViewModel(Expense model)
            : base(model)
        { }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Each read creates a new command that opens the expense payment hub with this Expense
        /// model.
        /// </summary>
        public IRelayCommand NewPaymentCommand
                => new RelayCommand(NewPayment);
        private void NewPayment()
        {
            Ioc.Default.GetRequiredService<INavigationService>().Navigate<HubExpensePaymentViewModel>(Model);
        }

        public IRelayCommand OpenAccountCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(Model.Account);
            });
        #endregion COMMANDS
    }
}
