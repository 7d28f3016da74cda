/*
 * Details page for Competence records. Resource lookup, the authorization-gated commands and
 * navigation handling all come from the generic base class.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Details
{
    public class CompetenceDetailsViewModel : BaseDetailsViewModel<Competence>
    {
        public CompetenceDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {

        }
    } 
}
