/*
 * Configures client debts for the shared resource screens. Creation goes through the hub debt view
 * instead of a form. Edit and details both open the same debt details view with the model.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class DebtResource : BaseResource<Debt>
    {
        public override string ModelPlural => "Deudas de clientes";
        public override string ModelSingular => "Deuda de cliente";
        /// <summary>
        /// Runs the policy Create check again on every read, so a bound control sees the current
        /// result.
        /// </summary>
        public bool CanCreate => AuthorizedToCreate();

        public override IconChar Icon => IconChar.WeightHanging;

        protected override Type Policy { get; } = typeof(DebtPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Hub.HubDebtViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, Debt model)
        {
            navigation.Navigate<ViewModels.Details.DebtDetailsViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, Debt model)
        {
            navigation.Navigate<ViewModels.Details.DebtDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<Debt> ToViewModelItem(Debt model) =>
            new ViewModels.Entities.DebtViewModel(model);

        /// <summary>
        /// Shows the linked account's name, so Account must be loaded.
        /// </summary>
        public override string GetDisplayName(Debt model) => model.Account.Name;
    }
}
