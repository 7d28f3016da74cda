using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Details
{
    /// <summary>
    /// Details page for a payment method; all behaviour comes from the base class.
    /// </summary>
    public class PaymentMethodDetailsViewModel : BaseDetailsViewModel<PaymentMethod>
    {
        public PaymentMethodDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    } 
}
