/*
 * Lists User records through the generic master view model with the dialog and navigation
 * services, and widens the listing query.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigUsersViewModel : BaseMasterViewModel<User>
    {
        public ConfigUsersViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
        }

        protected override void AddConstraintsForListing(Database.Eloquent.ModelQuery<User> query)
        {
            // The dotted path loads each user's assigned cash registers and, through them, the
            // CashRegister records.
            query.WithRelation("AssignedCashRegisters.CashRegister");
        }
    }
}
