/*
 * Configures cash closures for the shared resource screens. Creating one opens the cash register
 * details view with no model. NavigateToEditPage is not overridden, so it keeps the base behavior
 * of throwing.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.CashReport;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class CashClosureResource : BaseResource<CashClosure>
    {
        public override string ModelPlural => "Cierres de caja";
        public override string ModelSingular => "Cierre de caja";
        public override IconChar Icon => IconChar.PiggyBank;

        protected override Type Policy { get; } = typeof(CashClosurePolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<CashRegisterDetailsViewModel>();
        }

        public override void NavigateToDetailsPage(INavigationService navigation, CashClosure model)
        {
            navigation.Navigate<CashClosureDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<CashClosure> ToViewModelItem(CashClosure model)
            => new ViewModels.Entities.CashClosureViewModel(model);

        /// <summary>
        /// Joins the ending date, in the culture's general short date and time format, with the
        /// register name, so CashRegister must be loaded.
        /// </summary>
        public override string GetDisplayName(CashClosure model)
            => $"Cierre de Caja {model.EndingDate:g} de " + model.CashRegister.Name;
    }
}
