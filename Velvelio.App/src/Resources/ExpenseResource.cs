/*
 * Configures expense accounts for the shared resource screens: labels, a wallet icon, the policy,
 * one form view model for create and edit, the list item, and the name as display text.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class ExpenseResource : BaseResource<Expense>
    {
        public override string ModelPlural => "Cuentas de egreso";
        public override string ModelSingular => "Cuenta de egreso";
        public override IconChar Icon => IconChar.Wallet;

        protected override Type Policy { get; } = typeof(ExpensePolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.ExpenseFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, Expense model)
        {
            navigation.Navigate<ViewModels.Forms.ExpenseFormViewModel>(model);
        }

        /// <summary>
        /// Details show the transaction list of the expense's linked account, so the view receives
        /// Account rather than the expense itself.
        /// </summary>
        public override void NavigateToDetailsPage(INavigationService navigation, Expense model)
        {
            navigation.Navigate<ViewModels.Masters.AccountTransactionsMasterViewModel>(model.Account);
        }

        public override ViewModels.Entities.EntityViewModel<Expense> ToViewModelItem(Expense model) =>
            new ViewModels.Entities.ExpenseViewModel(model);

        public override string GetDisplayName(Expense model) => model.Name;
    }
}
