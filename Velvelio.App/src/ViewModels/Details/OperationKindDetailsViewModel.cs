using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Details
{
    /// <summary>
    /// Details page for an operation kind; all behaviour comes from the base class.
    /// </summary>
    public class OperationKindDetailsViewModel : BaseDetailsViewModel<OperationKind>
    {
        public OperationKindDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    } 
}
