using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Details
{
    /// <summary>
    /// Details page for a product; all behaviour comes from the base class.
    /// </summary>
    public class ProductDetailsViewModel : BaseDetailsViewModel<Product>
    {
        public ProductDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    } 
}
