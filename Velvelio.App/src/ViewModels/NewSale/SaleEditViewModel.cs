/*
 * Drives the sale editor page: it owns the general-info, client, product-lines, payments and
 * refunds sections and serves as the sale context they are given, forwarding client and total
 * changes as events. The money table in use switches between payments and refunds by the sign of
 * the product total. Each total or error change reruns Validate, whose message also decides
 * whether SaveCommand is enabled. Validation stays off from construction until OnNavigatedTo has
 * applied its argument. Saving fills a builder from each section in turn, then reopens this page
 * in the same tab with the saved sale as the previous one.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.NewSale.Lines;
using Velvelio.App.ViewModels.NewSale.Payments;
using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace Velvelio.App.ViewModels.NewSale
{
    public class SaleEditViewModel : ObservableRecipient, INavigationPage, ISaleContext
    {
        /// <summary>
        /// Raised for code that holds this object as its sale context, such as debt payment details
        /// that refresh their client on ClientChanged.
        /// </summary>
        public event EventHandler PaymentsTotalChanged;
        public event EventHandler ProductsTotalChanged;
        public event EventHandler ClientChanged;

        public IconChar Icon => IconChar.Receipt;

        public string Title => GetTitle();

        private CashRegister cashRegister;
        private string errorMessage = "";
        private readonly INavigationService navigationService;
        private readonly PaymentsTableViewModel paymentsTable;
        private readonly RefundsTableViewModel refundsTable;
        private string notes = string.Empty;
        private bool isNotesVisible;

        public SaleEditViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            // Switched off first so the events fired while the sections are built and filled don't
            // set an error message before the page is ready.
            DisableGlobalValidation();

            GeneralInfo = new GeneralInfoViewModel();
            ClientInfo = new ClientInfoViewModel(this.navigationService);
            LinesTable = new LinesTableViewModel(this);
            paymentsTable = new PaymentsTableViewModel(this);
            refundsTable = new RefundsTableViewModel(this);
            // Payments are in use at first; LinesTable_TotalChanged swaps in the refunds table
            // once the product total turns negative.
            MoneyTable = paymentsTable;

            MissingAmountBanner = new MissingAmountBannerViewModel(paymentsTable.CashPayment);

            GeneralInfo.PropertyChanged += GeneralInfo_PropertyChanged;
            ClientInfo.PropertyChanged += ClientInfo_PropertyChanged;
            paymentsTable.TotalChanged += MoneyList_TotalChanged;
            refundsTable.TotalChanged += MoneyList_TotalChanged;
            LinesTable.TotalChanged += LinesTable_TotalChanged;
            // An error change in any section reruns page-wide validation, keeping ErrorMessage and
            // the save command current.
            LinesTable.ErrorsChanged += (sender, e) => Validate();
            paymentsTable.ErrorsChanged += (sender, e) => Validate();
            refundsTable.ErrorsChanged += (sender, e) => Validate();

            // Save is enabled only while there is no error message; the ErrorMessage setter
            // re-queries it.
            SaveCommand = new RelayCommand(Save, canExecute: () => ErrorMessage == "");
            CancelCommand = new RelayCommand(Cancel);
        }

        public string HeaderText
        {
            get
            {
                if (ExistingSale is null)
                    return "Nuevo Trámite";
                else
                    return $"Editando trámite #{ExistingSale.TransactionId}";
            }
        }

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand CancelCommand { get; }

        public GeneralInfoViewModel GeneralInfo { get; }
        public ClientInfoViewModel ClientInfo { get; }
        public IMoneyTable MoneyTable { get; private set; }
        public LinesTableViewModel LinesTable { get; }
        public MissingAmountBannerViewModel MissingAmountBanner { get; }

        public CashRegister CashRegister
        {
            get => cashRegister;
            private set => SetProperty(ref cashRegister, value);
        }

        /// <summary>
        /// Reads CashRegister, which OnNavigatedTo assigns, so it is meaningful only after
        /// navigation.
        /// </summary>
        public string CashRegisterTooltip => $"Este trámite impactará en {CashRegister.Name}";

        public string ErrorMessage
        {
            get => errorMessage;
            protected set
            {
                if (SetProperty(ref errorMessage, value))
                    SaveCommand.NotifyCanExecuteChanged();
            }
        }
        
        public Sale ExistingSale { get; private set; } = null;
        public bool IsEditing => ExistingSale != null;
        public string EditingInfoText
        {
            get
            {
                if (ExistingSale == null)
                    return "";
                else
                    return $"Aquí puedes editar los productos y/o los pagos del trámite #{ExistingSale.TransactionId}. Al confirmar el trámite, ZenroVel anulará la transacción del trámite #{ExistingSale.TransactionId} y creará otra con los nuevos datos en esta pantalla.";
            }
        }

        public decimal PaymentsTotal => MoneyTable.Total;
        public decimal ProductsTotal => LinesTable.Total;

        public ClientViewModel Client
        {
            get => ClientInfo.Client;
            set
            {
                ClientInfo.Client = value;
            }
        }

        public string ClientName
        {
            // A hidden client-name field yields an empty name rather than whatever text it still
            // holds.
            get => ClientInfo.ClientNameIsVisible ? ClientInfo.ClientName : string.Empty;
            set => ClientInfo.ClientName = value ?? string.Empty;
        }
            

        public string Reference
        {
            get => GeneralInfo.Reference;
            set
            {
                GeneralInfo.Reference = value;
            }
        }
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value);
        }

        public bool IsNotesVisible
        {
            get => isNotesVisible;
            set
            {
                // The tooltip text depends on visibility, so it is re-announced when the flag
                // changes.
                if (SetProperty(ref isNotesVisible, value))
                    OnPropertyChanged(nameof(NotesButtonTooltipText));
            }
        }

        public string NotesButtonTooltipText => IsNotesVisible ? "Eliminar las notas de este trámite" : "Agregar notas para este trámite";

        public IRelayCommand ToggleNotesVisibilityCommand => new RelayCommand(() =>
        {
            IsNotesVisible = !IsNotesVisible;
        });

        private void GeneralInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Title embeds the reference, so a reference change re-announces it.
            if (e.PropertyName == nameof(GeneralInfoViewModel.Reference))
                OnPropertyChanged(nameof(Title));
        }
        private void ClientInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the client object, not of the typed name, raises ClientChanged.
            if (e.PropertyName == nameof(ClientInfoViewModel.Client))
                OnClientChanged();
        }

        private void MoneyList_TotalChanged(object sender, EventArgs value)
        {
            // Validation runs before the event is raised, so listeners already see the updated
            // ErrorMessage.
            Validate();
            PaymentsTotalChanged?.Invoke(this, EventArgs.Empty);
            UpdateMissingAmount();
        }

        /// <summary>
        /// The banner offers the cash payment what the payments lack; it stays empty for refunds.
        /// </summary>
        private void UpdateMissingAmount()
        {
            // E.g. products at 500 with payments at 350 put 150 on the banner; payments at 600 put
            // -150.
            MissingAmountBanner.MissingAmount = MoneyTable == paymentsTable ? LinesTable.Total - paymentsTable.Total : 0m;
        }

        private void LinesTable_TotalChanged(object sender, EventArgs value)
        {
            // A zero total counts as a sale, not a refund: 0 or 300 selects payments, -200 selects
            // refunds.
            var newPaymentsCollection = LinesTable.Total >= 0
                ? (IMoneyTable)paymentsTable
                : refundsTable;

            this.MoneyTable = newPaymentsCollection;

            // Title embeds the product total, so it is re-announced on every total change.
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(MoneyTable));
            Validate();
            ProductsTotalChanged?.Invoke(this, EventArgs.Empty);
            UpdateMissingAmount();
        }

        private void OnClientChanged()
        {
            ClientChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Cancel() => navigationService.Close(this, result: false);

        private bool Validate(bool force=false)
        {
            // While validation is off, only a forced call, as from Save, checks anything; other
            // calls clear the message and report success.
            if (!globalValidationIsEnabled)
            {
                if (!force)
                {
                    ErrorMessage = "";
                    return true;
                }
            }

            // Checks run in order and the first failure wins, e.g. products at 500 against money
            // at 450 with no field errors gets the mismatch message.
            if (LinesTable.HasErrors || MoneyTable.HasErrors)
            {
                ErrorMessage = "Por favor complete los campos con errores.";
                return false;
            }
            else if (LinesTable.Total == 0)
            {
                ErrorMessage = "El monto total de los productos es cero.";
                return false;
            }
            else if (MoneyTable.Total == 0)
            {
                ErrorMessage = "El monto total de los pagos es cero";
                return false;
            }
            else if (LinesTable.Total != MoneyTable.Total)
            {
                ErrorMessage = "Los totales de los productos y los pagos no coinciden.";
                return false;
            }

            ErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Call this on the constructor to delay validation until the object has been correctly initialized.
        /// </summary>
        protected void DisableGlobalValidation()
        {
            globalValidationIsEnabled = false;
        }

        /// <summary>
        /// Call this when the object is properly initialized to start validating its state.
        /// </summary>
        protected void EnableGlobalValidation()
        {
            globalValidationIsEnabled = true;
        }

        /// <summary>
        /// Starts true, but the constructor turns it off until OnNavigatedTo finishes.
        /// </summary>
        private bool globalValidationIsEnabled = true;

        private void Save()
        {
            // Forced, so switched-off validation never lets an unchecked sale through.
            if (!Validate(force: true)) return;

            // Notes are stored only while the notes area is visible; hidden notes are saved as
            // null even if text remains.
            var saleBuilder = new SaleBuilder(BatchedMessenger.Default)
            {
                CashRegister = this.CashRegister,
                EditedSale = this.ExistingSale,
                Notes = IsNotesVisible ? Notes : null
            };

            // Fill in all data about the sale stored
            // in the various components of the form
            ClientInfo.FillSaleBuilder(saleBuilder);
            GeneralInfo.FillSaleBuilder(saleBuilder);
            LinesTable.FillSaleBuilder(saleBuilder);
            // MoneyTable is whichever of payments or refunds the sign of the product total
            // selected, so only that table adds its entries.
            MoneyTable.FillSaleBuilder(saleBuilder);

            // Save sale to the database
            var createdSale = saleBuilder.Create();

            BatchedMessenger.Default.Send(new NotificationMessage("El trámite se guardó correctamente"));
            BatchedMessenger.Default.FlushMessages();

            // Preserve some form field values for usage
            // in a new sale that may be started
            GeneralInfo.SaveDropdownPreferences();

            // Make a note that this is the last sale created
            // so that it may be loaded on a new SaleEditor form.
            var request = new PreviousSaleCreatedRequest(createdSale);

            // Reopens this page in the same tab, passing the request that OnNavigatedTo there
            // turns into PreviousSale.
            navigationService.Navigate<SaleEditViewModel>(request, NavigationRoutingMode.SameTab);
        }

        /// <summary>
        /// Private, so only Save can produce the argument that marks a just-saved sale.
        /// </summary>
        private class PreviousSaleCreatedRequest
        {
            public Sale PreviousSale { get; }
            public PreviousSaleCreatedRequest(Sale previousSale)
            {
                PreviousSale = previousSale;
            }
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Without a current cash register, navigation fails here, before any section is
            // activated or filled.
            this.CashRegister = CashRegister.GetCurrent()
                ?? throw new VelvelioException("No tienes ninguna caja asignada. Por favor, contacta al administrador del sistema para que te asigne una caja.");

            GeneralInfo.IsActive = true;
            ClientInfo.IsActive = true;
            LinesTable.IsActive = true;
            paymentsTable.IsActive = true;
            refundsTable.IsActive = true;

            // Only the first matching argument type is applied; any other argument leaves the form
            // blank.
            if (e.Argument is Sale sale)
            {
                FillFromSale(sale);
            }
            else if (e.Argument is PreviousSaleCreatedRequest previousSaleNotification)
            {
                PreviousSale = new SaleViewModel(previousSaleNotification.PreviousSale);
            }
            else if (e.Argument is Deposit deposit)
            {
                paymentsTable.AddDeposit(deposit);
            }
            else if (e.Argument is Debt debt)
            {
                LinesTable.AddDebt(debt);
            }
            else if (e.Argument is QuickSaleRequest quickSaleRequest)
            {
                FillFromQuickSaleRequest(quickSaleRequest);
            }

            // Turned on only after the argument is applied, so the filling above ran with
            // ErrorMessage held empty.
            EnableGlobalValidation();
        }

        public void FillFromSale(Sale sale)
        {
            // Marks the page as editing; Save passes it to the builder as the edited sale.
            ExistingSale = sale;
            GeneralInfo.FillFromSale(sale);
            ClientInfo.FillFromSale(sale);
            LinesTable.FillFromSale(sale);
            paymentsTable.FillFromSale(sale);
            refundsTable.FillFromSale(sale);
            Notes = sale.Transaction.Notes ?? string.Empty;
            // Non-empty stored notes open the notes area.
            IsNotesVisible = !string.IsNullOrEmpty(Notes);
        }

        public SaleViewModel PreviousSale { get; set; }

        private string GetTitle()
        {
            // A reference that TrimToNull maps to null counts as missing.
            var saleReference = StringUtils.TrimToNull(GeneralInfo.Reference);
            var totalAmount = LinesTable.Total;
            var saleComment = HeaderText;

            bool hasReference = saleReference != null;
            bool hasTotalAmount = totalAmount != 0;

            // E.g. reference ABC with total 1500 gives ABC, then 1500 formatted as currency for
            // the current culture in parentheses, then the header text; with neither part, only
            // the header text is left.
            if (hasReference && hasTotalAmount) return $"{saleReference} ({totalAmount:C}) - {saleComment}";
            else if (hasReference) return $"{saleReference} - {saleComment}";
            else if (hasTotalAmount) return $"({totalAmount:C}) - {saleComment}";
            else return saleComment;
        }

        public class QuickSaleRequest
        {
            public string? Reference { get; set; }
            public bool IsNewVehicle { get; set; }
            public PaymentMethod? PaymentMethod { get; set; }
            public decimal Price { get; set; }
            public Product Product { get; set; }
        }

        private void FillFromQuickSaleRequest(QuickSaleRequest req)
        {
            // A null reference is stored as empty text.
            GeneralInfo.Reference = req.Reference ?? string.Empty;
            GeneralInfo.IsNewVehicle = req.IsNewVehicle;

            // Without a product no line is added, yet the price below still goes to payments.
            if (req.Product!=null)
            {
                LinesTable.AddProduct(req.Product, req.Price);
            }

            // The same price fills the product and the payment, so a quick sale balances with no
            // edits; a method takes the place of the cash the product put in, with no method it
            // goes to cash.
            if (req.PaymentMethod!=null)
            {
                paymentsTable.AddPaymentMethod(req.PaymentMethod, req.Price);
                paymentsTable.CashPayment.Amount = 0;
            }
            else
            {
                paymentsTable.CashPayment.Amount = req.Price;
            }
        }
    }
}
