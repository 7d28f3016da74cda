/*
 * Configures the bank entity for the shared resource screens: Spanish labels, icon, the policy
 * checked by the inherited authorization methods, target view models for create, edit and details,
 * and the list item and display name. Deletion also removes the bank's linked account.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class BankResource : BaseResource<Bank>
    {
        protected override Type Policy => typeof(BankPolicy);

        public override string ModelPlural => "Bancos";
        public override string ModelSingular => "Banco";
        public override IconChar Icon => IconChar.University;

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.BankFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, Bank model)
        {
            navigation.Navigate<ViewModels.Forms.BankFormViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, Bank model)
        {
            navigation.Navigate<ViewModels.Details.BankDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<Bank> ToViewModelItem(Bank model) =>
            new ViewModels.Entities.BankViewModel(model);

        public override string GetDisplayName(Bank model) => model.Name;

        /// <summary>
        /// The account is deleted first and the bank only if that succeeded, so a false result may
        /// come after the account is already removed.
        /// </summary>
        protected override bool Delete(Bank model)
        {
            if (model.Account.Delete())
            {
                return model.Delete();
            }
            return false;
        }
    }
}
