/*
 * Exposes a payment method's name, dates and its account's current balance, with a command that
 * gets the navigation service and opens that account's transaction list.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Masters;
using System;

namespace Velvelio.App.ViewModels.Entities {
    public class PaymentMethodViewModel : EntityViewModel<PaymentMethod> {
        public DateTime CreatedAt { get => Model.CreatedAt; }
        public DateTime UpdatedAt { get => Model.UpdatedAt; }
        public string Name => Model.Name;

        /// <summary>
        /// Read from the account's BalanceAmount on each access, so it shows whatever value the
        /// account holds when the binding reads it.
        /// </summary>
        public decimal CurrentBalanceAmount => Model.Account.BalanceAmount;
        public bool CurrentBalanceAmountIsNegative => CurrentBalanceAmount < 0;

        #region CONSTRUCTOR
        public PaymentMethodViewModel(PaymentMethod model)
            : base(model)
        { }
        #endregion

        #region COMMANDS
        public IRelayCommand OpenAccountCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(Model.Account);
            });
        #endregion COMMANDS
    }
}
