/*
 * Drives the form that records money a client deposits into a bank or cash account. Save first
 * validates the form and the account selector, then remembers the chosen account in user
 * preferences. It builds the deposit through DepositBuilder, linked to the bank or cash register
 * behind that account, then closes the form, posts a notification and raises Saved. OnNavigatedTo
 * must run first: it loads both selectors, then either fills the fields from a Request argument or
 * preselects the last account used. SaveAndOther saves, then opens a new form that keeps the same
 * account.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Velvelio.Database.Eloquent;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using FontAwesome.Sharp;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using System.ComponentModel.DataAnnotations;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Selectors;
using System;
using System.Linq;

namespace Velvelio.App.ViewModels.Hub
{
    public class HubDepositViewModel : ObservableValidator, INavigationPage
    {
        /// <summary>
        /// Raised after the deposit is created and the form is closed, carrying the new deposit.
        /// </summary>
        public event EventHandler<FormSavedEventArgs<Velvelio.App.Models.Deposit>>? Saved;

        private decimal amount;
        private string reference = string.Empty;
        private string notes = string.Empty;
        private DateTime selectedDate = DateTime.Now;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;

        public IconChar Icon => IconChar.MoneyCheckAlt;
        public string Title => "Depósito de cliente";
        public AccountSelectorViewModel ToAccountSelector { get; } = new AccountSelectorViewModel(AccountType.BankAccount, AccountType.CashAccount);
        public ClientSelectorViewModel ClientSelector { get; } = new ClientSelectorViewModel();

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand SaveAndOtherCommand { get; }
        public string SaveButtonText => "Guardar depósito de cliente";
        public IRelayCommand CancelCommand { get; }

        public HubDepositViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            // Wrapped in a lambda because Save returns a bool, which SaveAndOther needs and the
            // command ignores.
            SaveCommand = new RelayCommand(() => Save());
            SaveAndOtherCommand = new RelayCommand(SaveAndOther);
            CancelCommand = new RelayCommand(Cancel);
        }

        private void Cancel()
        {
            navigationService.Close(this, false);
        }

        private bool Save()
        {
            ValidateAllProperties();
            ToAccountSelector.Validate();
            if (HasErrors || ToAccountSelector.HasErrors)
            {
                return false;
            }

            // Stored only after validation passes. OnNavigatedTo reads it back to preselect this
            // account on the next visit.
            SharedValue.UpdateUserPreferences(prefs => prefs.LastUsedDepositDestinationAccountId = ToAccountSelector.SelectedItem!.Model.Id);

            DepositBuilder builder = new(null)
            {
                Amount = Amount,
                Client = ClientSelector.SelectedItem!.Model,
                ClientName = ClientSelector.ClientNameForDatabase,
                Reference = Reference,
                TransactionDate = SelectedDate,
                Notes = Notes
            };
            var selectedAccount = ToAccountSelector.SelectedItem.Model;
            // The selector offers only bank and cash accounts, so the else branch handles cash. A
            // bank is looked up by its AccountId, a cash register by its CashAccountId.
            if (selectedAccount.Type == AccountType.BankAccount)
            {
                builder.Bank = Bank.Where("AccountId", selectedAccount.Id).First();
            }
            else
            {
                builder.CashRegister = CashRegister.Where("CashAccountId", selectedAccount.Id).First();
            }
            var deposit = builder.Create();
            // The form is closed before the notification is sent and Saved is raised.
            navigationService.Close(this);
            WeakReferenceMessenger.Default.Send(new NotificationMessage("La transacción fue creada exitosamente"));
            Saved?.Invoke(this, new FormSavedEventArgs<Deposit>(deposit));
            return true;
        }

        private void SaveAndOther()
        {
            // A new form opens only when the save passed validation. It carries only the
            // destination account; the other Request fields keep their defaults.
            if (Save())
            {
                navigationService.Navigate<HubDepositViewModel>(new Request
                {
                    ToAccount = ToAccountSelector.SelectedItem!.Model,
                });
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubDepositViewModel), nameof(ValidateAmount))]
        public decimal Amount
        {
            get => amount;
            set => SetProperty(ref amount, value, true);
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha")]
        public DateTime SelectedDate
        {
            get => selectedDate;
            set => SetProperty(ref selectedDate, value, true);
        }

        [Display(Name = "Dominio")]
        public string Reference
        {
            get => reference;
            // Stored in upper case, so "abc123" becomes "ABC123". A null value would throw on
            // ToUpper, which is why OnNavigatedTo passes an empty string instead.
            set => SetProperty(ref reference, value.ToUpper(), true);
        }

        [Display(Name = "Notas")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        /// <summary>
        /// Zero and negatives fail with the same message: 0 and -10 are rejected, 0.01 passes.
        /// </summary>
        public static ValidationResult? ValidateAmount(decimal amount, ValidationContext _)
        {
            if (amount <= 0)
            {
                return new ValidationResult("El monto debe ser positivo");
            }

            return ValidationResult.Success;
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            ToAccountSelector.Refresh();
            // Without a bank or cash account the deposit has nowhere to go, so navigation is
            // stopped and the user is told how to create one.
            if (ToAccountSelector.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos un banco o caja en el sistema para poder crear un depósito de cliente. Puedes crear una nueva cuenta bancaria desde la pantalla de \"Bancos\" y una nueva caja desde la pantalla de \"Cajas\" en configuración.", "No hay cuentas bancarias o cajas en el sistema");
                return;
            }
            ClientSelector.Refresh();

            // A Request argument fills the form and returns early, so the remembered account is
            // not applied. A null ToAccount leaves no account selected.
            if (e.Argument is Request arg)
            {
                ToAccountSelector.SelectedItem = (arg.ToAccount == null) ? null : new AccountViewModel(arg.ToAccount);
                ClientSelector.SelectedItem = new ClientViewModel(arg.Client);
                ClientSelector.ClientName = arg.ClientName;
                Reference = arg.Reference ?? string.Empty;
                Amount = arg.Amount;
                return;
            }

            var preferences = SharedValue.GetUserPreferences();
            // Only a stored id is used. If that account is no longer listed, FirstOrDefault leaves
            // the selection null.
            if (preferences.LastUsedDepositDestinationAccountId is long lastAccountId)
            {
                ToAccountSelector.SelectedItem = ToAccountSelector.Items.FirstOrDefault(a => a.Model.Id == lastAccountId);
            }
        }

        public class Request
        {
            public Account? ToAccount { get; set; }
            public Client? Client { get; set; }
            public string? ClientName { get; set; }
            public string? Reference { get; set; }
            public decimal Amount { get; set; }
        }
    }
}
