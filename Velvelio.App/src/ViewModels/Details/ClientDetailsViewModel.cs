/*
 * Details page for Client records. Its title, icon, edit and delete commands and navigation
 * handling are all inherited from the generic base class.
 */
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Details
{
    public class ClientDetailsViewModel : BaseDetailsViewModel<Client>
    {
        public ClientDetailsViewModel(INavigationService navigationService, IDialogService dialogService) : base(navigationService, dialogService)
        {
        }
    } 
}
