/*
 * Records a transfer of money between two bank accounts as a single transaction. OnNavigatedTo
 * loads the banks, ordered by name, into the origin and destination lists, whose setters drop
 * banks the current user has locked; it refuses to open the page when fewer than two banks exist.
 * The origin and destination properties share one custom validator that rejects picking the same
 * bank twice, and each setter revalidates the other so the error appears or clears on both. Save
 * validates, then builds a transaction that takes the amount from the origin account and adds it
 * to the destination.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Builders;
using System.ComponentModel.DataAnnotations;
using Velvelio.App.Messages;
using FontAwesome.Sharp;
using System.Linq;
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Hub
{
    /// <summary>
    /// Este view-model maneja la interacción de la vista de registrar transferencias entre cuentas bancarias
    /// </summary>
    public class HubBankTransferViewModel : ObservableValidator, INavigationPage
    {
        private decimal amount;
        private Bank? fromAccount;
        private Bank? toAccount;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;

        public IconChar Icon
        {
            get
            {
                return IconChar.ExchangeAlt;
            }
        }

        public string Title
        {
            get { return "Transferencia entre bancos"; }
        }

        /// <summary>
        /// Este botón guarda el movimiento
        /// </summary>
        public IRelayCommand SaveCommand { get; }
        public string SaveButtonText
        {
            get
            {
                return "Guardar movimiento";
            }
        }

        /// <summary>
        /// Este botón cierra el diálogo
        /// </summary>
        public IRelayCommand CancelCommand { get; }

        private string notes = string.Empty;
        private DateTime selectedDate = DateTime.Now;
        private IList<Bank> fromAccountsList = new System.Collections.Generic.List<Bank>();
        private IList<Bank> toAccountsList = new System.Collections.Generic.List<Bank>();

        /// <summary>
        /// Balance text for the origin bank. It is set in the FromAccount setter and announced by
        /// hand there, because this auto-property raises no change notice itself.
        /// </summary>
        public string FromAccountInfoText { get; private set; } = "";

        /// <summary>
        /// Crea una nueva instancia de la clase <see cref="HubBankTransferViewModel"/>
        /// </summary>
        public HubBankTransferViewModel(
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
            if (HasErrors) return;
            // Both accounts are non-null here because the Required checks passed. The description
            // names the origin first, so a transfer from A to B reads "Transferencia de A a B".
            var builder = new TransactionBuilder()
            {
                Type = TransactionType.BankTransfer,
                Description = "Transferencia de " + FromAccount!.Name + " a " + ToAccount!.Name,
                Notes = Notes.TrimToNull(),
                TransactionDate = SelectedDate
            };
            // The two movements are -Amount and +Amount, so they cancel out. ValidateAmount
            // requires Amount to be positive, so money always leaves the origin.
            builder.AddMovement(FromAccount!.Account, -Amount);
            builder.AddMovement(ToAccount!.Account, Amount);
            builder.Create();
            // Closes the dialog once the transaction is created, then sends the success
            // notification through the default weak-reference messenger.
            navigationService.Close(this);
            WeakReferenceMessenger.Default.Send(new NotificationMessage("La transacción fue creada exitosamente"));
        }

        /// <summary>
        /// Este es el lista de bancos desde los cuales se puede realizar una transferencia
        /// </summary>
        public IList<Bank> FromAccountsList
        {
            get => fromAccountsList;
            // Drops any bank whose account has the Locked permission level for the user returned
            // by Services.Auth.User(), and stores the result as a new list.
            protected set => SetProperty(ref fromAccountsList, value.ToList().Where(b => !(Services.Auth.User().GetPermissionLevel(b.Account.Id) == AccountPermissionLevel.Locked)).ToList());
        }

        /// <summary>
        /// Este es el lista de bancos a los que se puede realizar una transferencia
        /// </summary>
        public IList<Bank> ToAccountsList
        {
            get => toAccountsList;
            protected set => SetProperty(ref toAccountsList, value.ToList().Where(b => !(Services.Auth.User().GetPermissionLevel(b.Account.Id) == AccountPermissionLevel.Locked)).ToList());

        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha")]
        public DateTime SelectedDate
        {
            get => selectedDate;
            set => SetProperty(ref selectedDate, value, true);
        }

        [Display(Name = "Notas")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string? Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        /// <summary>
        /// Returns an empty string when there is no account and a hidden-balance message when the
        /// account's balance is hidden. Otherwise it returns the current balance in currency
        /// format. The hidden check comes first, so a hidden balance is not looked up or shown.
        /// </summary>
        private string GetHidableBalanceText(Account? account)
        {
            if (account == null) return "";
            if (account.IsBalanceHidden()) return "El saldo de esta cuenta está oculto.";
            return string.Format(@"Saldo actual: {0:C}", account.GetCurrentBalance());
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Cuenta de origen")]
        [CustomValidation(typeof(HubBankTransferViewModel), nameof(ValidateAccounts))]
        public Bank? FromAccount
        {
            get
            {
                return fromAccount;
            }
            set
            {
                // Refreshes the info text and revalidates ToAccount only when the value actually
                // changes, because the same-bank rule depends on both fields.
                if (SetProperty(ref fromAccount, value, true))
                {
                    FromAccountInfoText = GetHidableBalanceText(FromAccount?.Account);
                    OnPropertyChanged(nameof(FromAccountInfoText));
                    ValidateProperty(ToAccount, nameof(ToAccount));
                }
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Cuenta de destino")]
        [CustomValidation(typeof(HubBankTransferViewModel), nameof(ValidateAccounts))]
        public Bank? ToAccount
        {
            get => toAccount;
            set
            {
                // Mirrors the FromAccount setter: on a change it refreshes the destination's
                // balance text and revalidates FromAccount.
                if (SetProperty(ref toAccount, value, true))
                {
                    ToAccountInfoText = GetHidableBalanceText(toAccount?.Account);
                    OnPropertyChanged(nameof(ToAccountInfoText));
                    ValidateProperty(FromAccount, nameof(FromAccount));
                }
            }
        }

        public string ToAccountInfoText
        {
            get
            {
                // The text is computed on every read from ToAccount, following the same rules as
                // GetHidableBalanceText.
                if (ToAccount == null) return "";
                if (ToAccount.Account.IsBalanceHidden()) return "El saldo de esta cuenta está oculto.";
                return string.Format(@"Saldo actual: {0:C}", ToAccount.Account.GetCurrentBalance());
            }
            private set => SetProperty(ref value, value, nameof(ToAccountInfoText));
        }


        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubBankTransferViewModel), nameof(ValidateAmount))]
        public decimal Amount
        {
            get
            {
                return amount;
            }
            set
            {
                SetProperty(ref amount, value, true);
            }
        }
        public static ValidationResult? ValidateAmount(decimal amount, ValidationContext a)
        {
            // Zero and negative amounts are rejected: 0 fails and 0.01 passes.
            if (amount <= 0)
                return new ValidationResult("El monto debe ser positivo");
            return ValidationResult.Success;
        }

        public static ValidationResult? ValidateAccounts(Bank a, ValidationContext context)
        {
            // Reads both accounts from the view model instead of the value passed in, so one check
            // serves both properties. A missing account counts as success here, which leaves that
            // error to Required.
            var vm = (HubBankTransferViewModel)context.ObjectInstance;
            if (vm.FromAccount == null || vm.ToAccount == null) return ValidationResult.Success;
            if (vm.FromAccount.Is(vm.ToAccount))
            {
                return new ValidationResult("Las cajas no pueden ser las mismas");
            }
            return ValidationResult.Success;
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // The same list is passed to both list setters, and each builds its own filtered copy.
            // The count check uses the unfiltered list; when it fails, PreventNavigation keeps the
            // page from opening.
            var banks = Bank.NewQuery().OrderBy(new string[] { "Name" }).Get().ToList();
            FromAccountsList = banks;
            ToAccountsList = banks;
            if (banks.Count < 2)
            {
                e.PreventNavigation();
                dialogService.ShowInfo(
                        "Se requiere que haya al menos dos bancos en el sistema para poder hacer una transferencia entre bancos. Puedes agregar una nueva cuenta bancaria desde la pantalla de \"Bancos\".",
                        "No hay suficientes bancos en el sistema"
                    );
                return;
            }
        }
    }
}
