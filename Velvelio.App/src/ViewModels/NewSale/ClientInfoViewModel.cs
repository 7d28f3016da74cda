/*
 * Lets the user pick a stored client for a sale, or type a free-text name when the blank first
 * list entry is selected. The list is reloaded on activation and on each client change message.
 * The selection feeds the sale builder, the client details tab and the new-client form, whose save
 * selects the new client.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using Velvelio.App.Models;
using Velvelio.App.Messages;
using Velvelio.Database.Eloquent;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Forms;

namespace Velvelio.App.ViewModels.NewSale {

    public class ClientInfoViewModel : ObservableRecipient, IRecipient<EntityChangedMessage<Client>> {

        private readonly INavigationService navigationService;

        public IRelayCommand AddClientCommand { get; }

        private IList<ClientViewModel> clientsList = new List<ClientViewModel>();
        private ClientViewModel client = new ClientViewModel();
        private string clientName = "";

        public ClientInfoViewModel(INavigationService navigationService) {
            this.navigationService = navigationService;
            // Details open only when the selected entry wraps a stored client; the Client setter
            // re-raises this check whenever the selection changes.
            OpenClientDetailsCommand = new RelayCommand(OpenClientDetails, () => Client?.Model != null);
            AddClientCommand = new RelayCommand(AddClient);
        }

        public IList<ClientViewModel> ClientsList {
            get => clientsList;
            private set => SetProperty(ref clientsList, value);
        }

        public IRelayCommand OpenClientDetailsCommand { get; }

        public ClientViewModel? Client {
            get => client;
            set {
                // The third argument makes ObservableRecipient also broadcast the change through
                // its messenger.
                if (SetProperty(ref client, value, true)) {
                    OnPropertyChanged(nameof(ClientNameIsVisible));
                    OpenClientDetailsCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public string ClientName {
            get => clientName;
            set => SetProperty(ref clientName, value);
        }

        /// <summary>
        /// True for the blank first entry, whose model is null, so the free-text name field is
        /// shown.
        /// </summary>
        public bool ClientNameIsVisible => Client!.Model == null;

        private void OpenClientDetails() {
            if (Client!= null) {
                navigationService.Navigate<ClientDetailsViewModel>(Client!.Model, NavigationRoutingMode.NewTab);
            }
        }

        private void RefreshClientsList() {
            // A null is put before the name-sorted clients, so index 0 becomes the blank entry.
            ClientsList = Velvelio.App.Models.Client.All()
                .OrderBy(c => c.Name)
                .Prepend(null!)
                .Select(c => new ClientViewModel(c))
                .ToList();
            
            // An existing selection survives refreshes; only a null selection falls back to the
            // blank first entry.
            Client ??= ClientsList.FirstOrDefault();
        }

        protected override void OnActivated() {
            // The base call registers the message handlers, so Receive runs only after activation.
            base.OnActivated();
            RefreshClientsList();
        }

        public void FillFromSale(Sale sale) {
            Client = new ClientViewModel(sale.Client!);
            ClientName = sale.ClientName ?? string.Empty;
        }

        public void FillSaleBuilder(SaleBuilder builder) {
            builder.Client = Client!.Model;
            // The typed name is sent only when no stored client is chosen; otherwise it is cleared
            // to null.
            builder.ClientName = Client!.Model == null ? ClientName : null;
        }

        private void AddClient() {
            // The form starts with a new client named with the trimmed text, e.g. "  Foo " becomes
            // "Foo", or with null when a stored client is selected.
            var client = ClientNameIsVisible
                ? new Client() { Name = ClientName.Trim() }
                : null;

            var clientForm = navigationService.NavigateOrFail<ClientFormViewModel>(
                client,
                NavigationRoutingMode.NewTab
            );
            // Once the form saves, the saved client is selected, which hides the free-text name
            // field.
            clientForm.Saved += (sender, e) => Client = new ClientViewModel(e.Model);
        }

        public void Receive(EntityChangedMessage<Client> message) {
            RefreshClientsList();
        }
    }
}
