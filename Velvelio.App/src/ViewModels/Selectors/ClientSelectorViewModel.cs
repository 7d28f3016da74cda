/*
 * Backs a client picker whose list starts with an entry wrapping null, the walk-in client,
 * followed by all clients ordered by name. The constructor registers it on the weak-reference
 * messenger, so any client change message reloads the list through Refresh. A typed name is used
 * when no real client is selected. AddClient opens a client form in a new tab seeded with that
 * name and selects the client once the form saves.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using Velvelio.Database;

namespace Velvelio.App.ViewModels.Selectors
{
    public class ClientSelectorViewModel : ObservableObject, IRecipient<EntityChangedMessage<Client>>
    {
        private ClientViewModel? selectedItem;
        private string? clientName;

        public ClientSelectorViewModel()
        {
            this.AddClientCommand = new RelayCommand(this.AddClient);
            // RegisterAll subscribes every IRecipient interface this class implements, here client
            // change messages.
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        public IRelayCommand AddClientCommand { get; }

        private IList<ClientViewModel> items = new List<ClientViewModel>();

        public IList<ClientViewModel> Items
        {
            get { return this.items; }
            private set { this.SetProperty(ref this.items, value); }
        }

        public ClientViewModel? SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.SetProperty(ref this.selectedItem, value);
            }
        }

        [Display(Name = "Nombre del cliente")]
        public string? ClientName
        {
            get
            {
                return this.clientName;
            }

            set
            {
                this.SetProperty(ref this.clientName, value);
            }
        }

        /// <summary>
        /// Expects SelectedItem to be set, as Refresh ensures; gives the selected client's name,
        /// else the trimmed typed name, else an empty string.
        /// </summary>
        public string ClientNameForDatabase
        {
            get
            {
                if (this.SelectedItem!.Model != null)
                {
                    return this.SelectedItem!.Model.Name;
                }

                return StringUtils.TrimToNull(this.ClientName) ?? string.Empty;
            }
        }

        public void Refresh()
        {
            this.Items = Client.All()
                .OrderBy(c => c.Name)
                .Prepend(null) // We add null manually at the beginning, so it's treated as "Client de paso"
                .Select(c => new ClientViewModel(c))
                .ToList();

            // Keeps an existing selection; only an empty selection falls back to the first,
            // walk-in entry.
            this.SelectedItem ??= this.Items.FirstOrDefault();
        }

        private void AddClient()
        {
            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();

            var client = new Client
            {
                Name = this.ClientNameForDatabase,
            };

            navigationService.NavigateOrFail<ClientFormViewModel>(client, NavigationRoutingMode.NewTab).Saved += (sender, e) =>
            {
                // The saved model is wrapped in a new view model and becomes the selection.
                this.SelectedItem = new ClientViewModel(e.Model);
            };
        }

        /// <summary>
        /// Created, updated and deleted changes all trigger a full reload.
        /// </summary>
        public void Receive(EntityChangedMessage<Client> message)
        {
            this.Refresh();
        }
    }
}
