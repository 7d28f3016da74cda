/*
 * Shows one sale as a page and lets the user open its account, product or transaction, open the
 * full editor in a new tab, or edit a few fields in an inline form. Navigation hands a Sale to
 * OnNavigatedTo, which refreshes it and passes it to SetSale. SetSale wraps the sale in ViewModel,
 * points the shared void command at its transaction and raises the change notifications the view
 * needs. QuickEdit builds a QuickEditForm over the same Sale model and initializes it before
 * showing it. When the form closes, a save refreshes the sale and runs SetSale again, and EditForm
 * is cleared in both cases.
 */
using FontAwesome.Sharp;
using Humanizer;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.ViewModels.NewSale;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;

namespace Velvelio.App.ViewModels.Details
{
    public class SaleDetailsViewModel : ObservableObject, INavigationPage
    {
        public SaleDetailsViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;

            OpenAccountDetailsCommand = new RelayCommand<AccountViewModel>(OpenAccountDetails);
            // Disabled for a null product or when the current user may not view it under
            // ProductPolicy.
            OpenProductDetailsCommand = new RelayCommand<Product>(OpenProductDetails, product => product != null && Auth.Can(ProductPolicy.View, product));
            // The permission check reads ViewModel.Model, so ViewModel must already be set by
            // OnNavigatedTo when this is evaluated.
            QuickEditCommand = new RelayCommand(QuickEdit, () => Auth.Can(SalePolicy.Update, ViewModel.Model));
            // Full editing is allowed exactly when the sale's transaction can still be voided.
            EditSaleCommand = new RelayCommand(EditSale, () => CanEditSale);
            OpenTransactionCommand = new RelayCommand(OpenTransaction);

            // A single instance is kept for the page, and SetSale points it at the transaction of
            // each loaded sale.
            VoidTransactionCommand = new VoidTransactionCommand();
        }

        private readonly INavigationService navigationService;

        /// <summary>
        /// Built from the loaded sale's display id, so it also needs ViewModel to be set.
        /// </summary>
        public string Title => "Trámite " + ViewModel.DisplayId;

        public IconChar Icon => IconChar.Receipt;

        public SaleViewModel ViewModel { get; protected set; }

        public IRelayCommand<AccountViewModel> OpenAccountDetailsCommand { get; }

        public IRelayCommand<Product> OpenProductDetailsCommand { get; }

        public IRelayCommand QuickEditCommand { get; }

        public IRelayCommand EditSaleCommand { get; }

        /// <summary>
        /// Null while no quick edit is open; SetProperty raises the change notification so the view
        /// can show or hide the form.
        /// </summary>
        public QuickEditForm EditForm
        {
            get => editForm;
            private set => SetProperty(ref editForm, value);
        }

        /// <summary>
        /// Holds edited copies of a sale's fields with validation, and writes them back to the sale
        /// only when Save succeeds.
        /// </summary>
        public class QuickEditForm : ObservableValidator
        {
            public event EventHandler<FormClosedEventArgs> Closed;

            public QuickEditForm(Sale sale)
            {
                this.sale = sale;
                SaveCommand = new RelayCommand(Save);
                CancelCommand = new RelayCommand(Cancel);
            }


            /// <summary>
            /// The list fields start empty and are filled by Initialize.
            /// </summary>
            private IList<ClientViewModel> clientsList = new List<ClientViewModel>();
            public IList<ClientViewModel> ClientsList
            {
                get => clientsList;
                private set => SetProperty(ref clientsList, value);
            }

            private IList<OperationKindViewModel> operationKindsList = new List<OperationKindViewModel>();
            public IList<OperationKindViewModel> OperationKindsList
            {
                get => operationKindsList;
                private set => SetProperty(ref operationKindsList, value);
            }

            private IList<CompetenceViewModel> competencesList = new List<CompetenceViewModel>();
            public IList<CompetenceViewModel> CompetencesList
            {
                get => competencesList;
                private set => SetProperty(ref competencesList, value);
            }

            public IRelayCommand SaveCommand { get; }
            public IRelayCommand CancelCommand { get; }

            private ClientViewModel client;
            [Display(Name = "Cliente")]
            public ClientViewModel Client
            {
                get => client;
                set
                {
                    // Passing true validates the new value, and ClientNameIsVisible is re-raised
                    // only when the client actually changes, because it is derived from Client.
                    if (SetProperty(ref client, value, true))
                    {
                        OnPropertyChanged(nameof(ClientNameIsVisible));
                    }
                }
            }

            /// <summary>
            /// Set once in Initialize, with no change notification.
            /// </summary>
            public bool ClientIsReadOnly { get; private set; }
            public bool ClientIsEditable => !ClientIsReadOnly;


            /// <summary>
            /// True for the entry wrapping no client record, which is the blank choice Initialize
            /// prepends or a sale without a client; Client must not be null here.
            /// </summary>
            public bool ClientNameIsVisible => Client.Model == null;

            private string clientName = string.Empty;
            [Display(Name = "Nombre de Cliente")]
            public string ClientName
            {
                get => clientName;
                set => SetProperty(ref clientName, value, true);
            }


            private string reference = string.Empty;
            [Display(Name = "Dominio")]
            public string Reference
            {
                get => reference;
                // Stored upper-cased, so "abc123" becomes "ABC123"; a null value throws on
                // ToUpper.
                set => SetProperty(ref reference, value.ToUpper(), true);
            }

            private OperationKindViewModel operationKind;
            [Display(Name = "Tipo de trámite")]
            public OperationKindViewModel OperationKind
            {
                get => operationKind;
                set => SetProperty(ref operationKind, value, true);
            }

            private CompetenceViewModel competence;
            [Display(Name = "Competencia")]
            public CompetenceViewModel Competence
            {
                get => competence;
                set => SetProperty(ref competence, value, true);
            }

            private string notes = string.Empty;
            [Display(Name = "Notas")]
            public string Notes
            {
                get => notes;
                set => SetProperty(ref notes, value, true);
            }

            private readonly Sale sale;

            /// <summary>
            /// Each choice list gets a leading entry with a null model so "none" can be picked, and
            /// clients are sorted by name; the fields are then loaded from the sale.
            /// </summary>
            public void Initialize()
            {
                OperationKindsList = Model<OperationKind>.All().Prepend(null).Select(x => new OperationKindViewModel(x)).ToList();
                CompetencesList = Model<Competence>.All().Prepend(null).Select(x => new CompetenceViewModel(x)).ToList();
                ClientsList = Model<Client>.All().OrderBy(x => x.Name).Prepend(null).Select(x => new ClientViewModel(x, null)).ToList();

                var sale = this.sale;
                Reference = sale.Reference ?? string.Empty;
                OperationKind = new OperationKindViewModel(sale.OperationKind);
                Competence = new CompetenceViewModel(sale.Competence);
                Client = new ClientViewModel(sale.Client, null);
                // Writes the backing field directly, so no validation or change notification runs
                // for the loaded name.
                clientName = sale.ClientName ?? string.Empty;
                Notes = sale.Transaction.Notes ?? string.Empty;
                // The client is locked when any payment is a deposit, debt or deposit refund, and
                // Save then leaves ClientId as it is.
                ClientIsReadOnly = sale.SalePayments.Any(x => x.Type == SalePaymentType.Deposit || x.Type == SalePaymentType.Debt || x.Type == SalePaymentType.DepositRefund);
            }

            private void Cancel()
            {
                // Reports false so the page leaves the sale unchanged.
                Closed?.Invoke(this, new FormClosedEventArgs(false));
            }

            private void Save()
            {
                // If any field fails validation, the method returns and the form stays open.
                ValidateAllProperties();
                if (HasErrors) { return; }

                var sale = this.sale;
                sale.Reference = Reference.TrimToNull();
                // Picking the blank entry gives a null model and so clears the id.
                sale.OperationKindId = OperationKind.Model?.Id;
                sale.CompetenceId = Competence.Model?.Id;
                // A free-text name is kept only when no client record is selected; otherwise it is
                // cleared.
                sale.ClientName = ClientNameIsVisible ? ClientName.TrimToNull() : null;
                if (!ClientIsReadOnly)
                {
                    sale.ClientId = Client?.Id;
                }
                sale.Save();

                sale.Transaction.Notes = Notes.TrimToNull();
                // The description is rebuilt from the sale after its fields are updated, so it
                // reflects the new values.
                sale.Transaction.Description = SaleBuilder.GetDescription(sale);
                sale.Transaction.Save();

                // Broadcasts the updates so other listeners can refresh both entities, then posts
                // a user notification.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Sale>(EntityChangeType.Updated, sale));
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Transaction>(EntityChangeType.Updated, sale.Transaction));
                WeakReferenceMessenger.Default.Send(new NotificationMessage("Cambios guardados"));

                // Reporting true makes the page reload the sale.
                Closed?.Invoke(this, new FormClosedEventArgs(true));
            }
        }

        private QuickEditForm editForm;

        public VoidTransactionCommand VoidTransactionCommand { get; private set; }

        public IRelayCommand OpenTransactionCommand { get; }

        private void SetSale(Sale sale)
        {
            ViewModel = new SaleViewModel(sale);
            // Retargets the shared void command at the newly wrapped sale's transaction.
            VoidTransactionCommand.Transaction = ViewModel.Model.Transaction;

            // ViewModel's setter raises no notification, so it is raised here, along with
            // CanEditSale, which depends on it.
            OnPropertyChanged(nameof(ViewModel));
            OnPropertyChanged(nameof(CanEditSale));

            // Re-evaluates which commands can run for the new sale.
            EditSaleCommand.NotifyCanExecuteChanged();
            OpenTransactionCommand.NotifyCanExecuteChanged();
        }

        public bool CanEditSale
        {
            get
            {
                return ViewModel.Model.Transaction.CanBeVoided;
            }
        }

        private void EditSale()
        {
            navigationService.Navigate<SaleEditViewModel>(ViewModel.Model, NavigationRoutingMode.NewTab);
        }

        private void OpenTransaction()
        {
            navigationService.Navigate<TransactionDetailsViewModel>(ViewModel.Model.Transaction);
        }

        private void QuickEdit()
        {
            // The form edits the same Sale instance the page displays.
            var form = new QuickEditForm(ViewModel.Model);
            form.Initialize();
            form.Closed += Form_Closed;
            EditForm = form;
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            if (e.IsSaved)
            {
                // After a save, the model is refreshed and re-wrapped so the page shows the stored
                // values.
                ViewModel.Model.Refresh(true);
                SetSale(ViewModel.Model);
            }
            // Clearing EditForm hides the form after both a save and a cancel.
            EditForm = null;
        }

        private void OpenProductDetails(Product product)
        {
            // Guards the same null case that the command's CanExecute already excludes.
            if (product != null)
            {
                navigationService.Navigate<ProductDetailsViewModel>(product);
            }
        }

        private void OpenAccountDetails(AccountViewModel obj)
        {
            if (obj != null)
            {
                // Opens the account's transaction list for the wrapped account model.
                navigationService.Navigate<AccountTransactionsMasterViewModel>(obj.Model);
            }
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Only a Sale argument is accepted; it is refreshed before being shown, and any other
            // argument throws ArgumentException.
            if (e.Argument is Sale sale)
            {
                sale.Refresh(true);
                SetSale(sale);
            }
            else
            {
                throw new ArgumentException("Argument must be a Sale", nameof(e));
            }
        }
    }
}
