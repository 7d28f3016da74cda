/*
 * Fills in BaseResource's overridable members for products. It supplies Spanish labels and a tag
 * icon, and sends create, edit and details requests to the matching view models. It also wraps
 * each product in a ProductViewModel for list items, shows the product's Name as its display text,
 * and names ProductPolicy as its policy type.
 */
using FontAwesome.Sharp;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using System;

namespace Velvelio.App.Resources
{
    public class ProductResource : BaseResource<Models.Product>
    {
        public override string ModelPlural => "Productos";
        public override string ModelSingular => "Producto";
        public override IconChar Icon => IconChar.Tag;

        /// <summary>
        /// Create and edit open the same form view model; the only difference is the argument, null
        /// here and the product itself when editing.
        /// </summary>
        public override void NavigateToCreatePage(INavigationService navigation) => navigation.Navigate<ProductFormViewModel>(null);

        public override void NavigateToEditPage(INavigationService navigation, Models.Product model) => navigation.Navigate<ProductFormViewModel>(model);

        public override void NavigateToDetailsPage(INavigationService navigation, Models.Product model) => navigation.Navigate<ProductDetailsViewModel>(model);

        public override EntityViewModel<Models.Product> ToViewModelItem(Models.Product model) => new ProductViewModel(model);

        public override string GetDisplayName(Models.Product model) => model.Name;

        /// <summary>
        /// ProductPolicy lets every user view products and only admins create, update or delete
        /// them.
        /// </summary>
        protected override Type Policy { get; } = typeof(ProductPolicy);
    }
}
