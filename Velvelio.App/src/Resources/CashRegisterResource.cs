/*
 * Configures cash registers for the shared resource screens: Spanish labels, icon and policy, one
 * form view model for create and edit, the cash report details view, the list item and the display
 * name.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class CashRegisterResource : BaseResource<CashRegister>
    {
        public override string ModelPlural => "Cajas";
        public override string ModelSingular => "Caja";
        public override IconChar Icon => IconChar.CashRegister;

        protected override Type Policy { get; } = typeof(CashRegisterPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.CashRegisterFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, CashRegister model)
        {
            navigation.Navigate<ViewModels.Forms.CashRegisterFormViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, CashRegister model)
        {
            // Details open the cash report view, the same view model that CashClosureResource
            // opens without a model for creation.
            navigation.Navigate<ViewModels.CashReport.CashRegisterDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<CashRegister> ToViewModelItem(CashRegister model)
            => new ViewModels.Entities.CashRegisterViewModel(model);

        public override string GetDisplayName(CashRegister model) => model.Name;

        /// <summary>
        /// Uses DeleteCascade instead of the base model.Delete, so removal goes through the model's
        /// cascading delete.
        /// </summary>
        protected override bool Delete(CashRegister model) => model.DeleteCascade();
    }
}
