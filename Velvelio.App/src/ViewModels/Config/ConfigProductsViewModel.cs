/*
 * Lists Product records through the generic master view model with the dialog and navigation
 * services, and widens the listing query.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigProductsViewModel : BaseMasterViewModel<Product>
    {
        public ConfigProductsViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
        }

        protected override void AddConstraintsForListing(Database.Eloquent.ModelQuery<Product> query)
        {
            // Loads each product's Supplier relation together with the listed rows.
            query.WithRelation("Supplier");
        }
    }
}
