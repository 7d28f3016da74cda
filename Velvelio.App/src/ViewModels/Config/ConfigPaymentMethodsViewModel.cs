/*
 * Ties the generic master view model to PaymentMethod records with the dialog and navigation
 * services, and adds no behavior of its own.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigPaymentMethodsViewModel : BaseMasterViewModel<PaymentMethod>
    {
        public ConfigPaymentMethodsViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
        }
    }
}
