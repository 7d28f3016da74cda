/*
 * Details page view-model for Workstation entities; all behaviour comes from BaseDetailsViewModel,
 * and the constructor only passes the navigation and dialog services on.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Details
{
    public class WorkstationDetailsViewModel : BaseDetailsViewModel<Workstation>
    {
        public WorkstationDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    }
}
