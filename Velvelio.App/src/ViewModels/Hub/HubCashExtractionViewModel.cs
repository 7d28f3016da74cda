/*
 * Records moving cash out of a cash box into a bank account. Two account selectors supply the
 * origin and the destination: one is limited to cash accounts, the other to bank accounts.
 * OnNavigatedTo refreshes both and blocks the page when either has no items. Save validates the
 * amount, date and notes together with both selectors, then creates a cash extraction transaction
 * with one negative and one positive movement of the same amount and closes the page.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Navigation;
using Velvelio.App.Models;
using System.ComponentModel.DataAnnotations;
using Velvelio.App.Services;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.ViewModels.Entities;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.ViewModels.Hub
{
    /// <summary>
    /// Este view-model maneja la interacción de la vista de registrar transacciones de retiro de caja
    /// </summary>
    public class HubCashExtractionViewModel : ObservableValidator, INavigationPage
    {
        private decimal amount;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;

        /// <summary>
        /// Este botón guarda el movimiento
        /// </summary>
        public IRelayCommand SaveCommand { get; }
        public string SaveButtonText
        {
            get
            {
                return "Guardar retiro de caja";
            }
        }

        /// <summary>
        /// The constructor argument limits each selector to one account type: cash accounts for the
        /// origin, bank accounts for the destination.
        /// </summary>
        public AccountSelectorViewModel FromAccount { get; } = new AccountSelectorViewModel(AccountType.CashAccount);
        public AccountSelectorViewModel ToAccount { get; } = new AccountSelectorViewModel(AccountType.BankAccount);

        /// <summary>
        /// Este botón cierra el diálogo
        /// </summary>
        public IRelayCommand CancelCommand { get; }

        private string notes = string.Empty;
        private DateTime selectedDate = DateTime.Now;

        /// <summary>
        /// Crea una nueva instancia de la clase <see cref="HubCashExtractionViewModel"/>
        /// </summary>
        public HubCashExtractionViewModel(
            INavigationService navigationService,
            IDialogService dialogService
        )
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            SaveCommand = new RelayCommand(() => Save());
            CancelCommand = new RelayCommand(() => Cancel());
        }

        private void Cancel()
        {
            navigationService.Close(this, false);
        }

        private void Save()
        {
            ValidateAllProperties();
            // The selectors keep their own validation state, so they are validated separately and
            // their errors are checked together with this view model's HasErrors.
            FromAccount.Validate();
            ToAccount.Validate();
            if (HasErrors || FromAccount.HasErrors || ToAccount.HasErrors) return;
            var builder = new TransactionBuilder()
            {
                Type = TransactionType.CashExtraction,
                Notes = Notes.TrimToNull(),
                TransactionDate = SelectedDate
            };
            // Takes Amount from the cash account and adds it to the bank account. The two
            // movements sum to zero, and ValidateAmount keeps Amount positive.
            builder.AddMovement(FromAccount!.Model, -Amount);
            builder.AddMovement(ToAccount!.Model, Amount);
            builder.Create();
            // The page closes before the success notification is sent through the default
            // weak-reference messenger.
            navigationService.Close(this);
            WeakReferenceMessenger.Default.Send(new NotificationMessage("La transacción fue creada exitosamente"));
        }

        [Display(Name = "Notas")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string? Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubCashExtractionViewModel), nameof(ValidateAmount))]
        public decimal Amount
        {
            get
            {
                return amount;
            }
            set
            {
                // Passing true validates on every change, so the positive-amount error shows as
                // soon as the value is entered.
                SetProperty(ref amount, value, true);
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha")]
        public DateTime SelectedDate
        {
            get => selectedDate;
            set => SetProperty(ref selectedDate, value, true);
        }

        public string ToAccountInfoText
        {
            get; private set;
        } = "";


        public IconChar Icon
        {
            get
            {
                return IconChar.ExchangeAlt;
            }
        }

        public string Title
        {
            get { return "Retiro de efectivo de caja"; }
        }




        public static ValidationResult? ValidateAmount(decimal amount, ValidationContext a)
        {
            // Rejects zero and negative amounts: 0 fails while 0.01 passes.
            if (amount <= 0)
                return new ValidationResult("El monto debe ser positivo");
            return ValidationResult.Success;
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Both selectors are reloaded on every navigation, so newly created cash boxes or
            // banks appear. The cash check runs first, so when neither kind exists the user sees
            // only the cash box message.
            FromAccount.Refresh();
            ToAccount.Refresh();

            if (FromAccount.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo(
                        "Se requiere que haya al menos una caja en el sistema para poder extraer dinero de una caja. Puedes crear una nueva caja desde la pantalla de \"Cajas\". en configuración",
                        "No hay cajas en el sistema"
                    );
                return;
            }
            if (ToAccount.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo(
                        "Se requiere que haya al menos un banco en el sistema para poder extraer dinero de una caja. Puedes crear una nueva cuenta bancaria desde la pantalla de \"Bancos\" en configuración.",
                        "No hay cuentas bancarias en el sistema"
                    );
                return;
            }
        }
    }
}
