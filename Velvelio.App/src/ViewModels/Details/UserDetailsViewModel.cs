/*
 * Details page view-model for User entities; all behaviour comes from BaseDetailsViewModel, and
 * the constructor only passes the services on.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Details
{
    public class UserDetailsViewModel : BaseDetailsViewModel<User>
    {
        public UserDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    }
}
