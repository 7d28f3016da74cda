/*
 * Ties the generic master view model to CashRegister records with the dialog and navigation
 * services, and adds no behavior of its own.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigCashRegistersViewModel : BaseMasterViewModel<CashRegister>
    {
        public ConfigCashRegistersViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
        }
    }
}
