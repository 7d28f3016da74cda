/*
 * Fills in BaseResource's overridable members for suppliers. Create and edit share
 * SupplierFormViewModel and differ only in the argument, null or the supplier. Details go to
 * SupplierDetailsViewModel, list items are SupplierViewModel wrappers, and the display text is the
 * supplier's Name. Deletion is overridden to go through the model's own DeleteCascade.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using System;

namespace Velvelio.App.Resources
{
    public class SupplierResource : BaseResource<Supplier>
    {
        public override string ModelPlural => "Organismos";
        public override string ModelSingular => "Organismo";

        public override IconChar Icon => IconChar.Building;

        public override void NavigateToCreatePage(INavigationService navigation) => navigation.Navigate<SupplierFormViewModel>(null);

        public override void NavigateToEditPage(INavigationService navigation, Supplier model) => navigation.Navigate<SupplierFormViewModel>(model);

        public override void NavigateToDetailsPage(INavigationService navigation, Supplier model) => navigation.Navigate<SupplierDetailsViewModel>(model);

        public override EntityViewModel<Supplier> ToViewModelItem(Supplier model) => new SupplierViewModel(model);

        public override string GetDisplayName(Supplier model) => model.Name;

        /// <summary>
        /// The base Delete is not called; the result of DeleteCascade is returned unchanged to the
        /// caller.
        /// </summary>
        protected override bool Delete(Supplier model)
        {
            return model.DeleteCascade();
        }

        /// <summary>
        /// SupplierPolicy limits create, update and delete to admins.
        /// </summary>
        protected override Type Policy { get; } = typeof(SupplierPolicy);
    }
}
