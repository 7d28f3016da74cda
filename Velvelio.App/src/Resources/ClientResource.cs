/*
 * Configures clients for the shared resource screens: Spanish labels, a users icon and the policy
 * type checked by the inherited authorization methods. One form view model is reused for create
 * and, given the chosen client, for edit, and details have a dedicated view. A client becomes a
 * ClientViewModel item, its name is the display text, and deletion uses the base model delete.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class ClientResource : BaseResource<Client>
    {
        public override string ModelPlural => "Clientes";
        public override string ModelSingular => "Cliente";
        public override IconChar Icon => IconChar.Users;

        protected override Type Policy { get; } = typeof(ClientPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.ClientFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, Client model)
        {
            navigation.Navigate<ViewModels.Forms.ClientFormViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, Client model)
        {
            navigation.Navigate<ViewModels.Details.ClientDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<Client> ToViewModelItem(Client model)
            => new ViewModels.Entities.ClientViewModel(model);

        public override string GetDisplayName(Client model) => model.Name;
    }
}
