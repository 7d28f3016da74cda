/*
 * Fills in BaseResource's overridable members for sales. Creating opens SaleEditViewModel with a
 * null argument, while both editing and viewing an existing sale open SaleDetailsViewModel.
 * CanCreate exposes the base AuthorizedToCreate result as a property. Display text falls back to
 * the transaction id when the sale has no Reference.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.NewSale;
using System;

namespace Velvelio.App.Resources
{
    public class SaleResource : BaseResource<Sale>
    {
        public override string ModelPlural => "Tr\u00E1mites";
        public override string ModelSingular => "Tr\u00E1mite";
        public bool CanCreate => AuthorizedToCreate();

        public override IconChar Icon => IconChar.Receipt;

        public override void NavigateToCreatePage(INavigationService navigation) => navigation.Navigate<SaleEditViewModel>(null);

        /// <summary>
        /// Editing deliberately reuses the details view model, so an existing sale never reopens
        /// SaleEditViewModel from here.
        /// </summary>
        public override void NavigateToEditPage(INavigationService navigation, Sale model) => navigation.Navigate<SaleDetailsViewModel>(model);

        public override void NavigateToDetailsPage(INavigationService navigation, Sale model) => navigation.Navigate<SaleDetailsViewModel>(model);

        public override EntityViewModel<Sale> ToViewModelItem(Sale model) => new SaleViewModel(model);

        /// <summary>
        /// Example: a sale with a null Reference and TransactionId 42 is shown as "Trámite #42"; an
        /// empty but non-null Reference is returned as is.
        /// </summary>
        public override string GetDisplayName(Sale model) => model.Reference ?? $"Trámite #{model.TransactionId}";

        /// <summary>
        /// SalePolicy also requires AssignedCashRegister.GetCurrent to return non-null before
        /// Create or Update pass.
        /// </summary>
        protected override Type Policy { get; } = typeof(SalePolicy);
    }
}
