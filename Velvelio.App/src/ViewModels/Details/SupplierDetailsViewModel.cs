/*
 * Supplier details page with no members of its own: it only passes the navigation and dialog
 * services to the shared details base for Supplier.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.NewSale;

namespace Velvelio.App.ViewModels.Details
{
    public class SupplierDetailsViewModel : BaseDetailsViewModel<Supplier>
    {
        public SupplierDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    }
}
