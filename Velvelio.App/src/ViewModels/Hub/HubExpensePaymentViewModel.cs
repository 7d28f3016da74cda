/*
 * Drives the form that pays an expense account from a cash or bank account. Save validates the
 * form and both account selectors, then records an ExpensePayment transaction with two equal and
 * opposite movements. It then closes the form, posts a notification and raises Saved with the
 * transaction. OnNavigatedTo must run first to load both selectors. It blocks opening when either
 * side has no accounts, and it can preselect the expense account from an Expense argument.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using FontAwesome.Sharp;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using System.ComponentModel.DataAnnotations;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Controls;
using System;
using System.Linq;

namespace Velvelio.App.ViewModels.Hub
{
    public class HubExpensePaymentViewModel : ObservableValidator, INavigationPage
    {
        public event EventHandler<FormSavedEventArgs<Transaction>>? Saved;

        private decimal amount;
        private string notes = string.Empty;
        private DateTime selectedDate = DateTime.Now;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;

        public IconChar Icon => IconChar.ExchangeAlt;
        public string Title => "Pago de cuenta de egreso";

        /// <summary>
        /// Money leaves one of these cash or bank accounts; ToAccount lists only expense accounts.
        /// </summary>
        public AccountSelectorViewModel FromAccount { get; } = new AccountSelectorViewModel(AccountType.CashAccount, AccountType.BankAccount);
        public AccountSelectorViewModel ToAccount { get; } = new AccountSelectorViewModel(AccountType.ExpensesAccount);

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand SaveAndOtherCommand { get; }
        public string SaveButtonText => "Guardar pago de cuenta";
        public IRelayCommand CancelCommand { get; }

        public HubExpensePaymentViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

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
            FromAccount.Validate();
            ToAccount.Validate();
            // Any error in the form or either selector stops the save before anything is written.
            // The false result keeps SaveAndOther from opening another form.
            if (HasErrors || FromAccount.HasErrors || ToAccount.HasErrors)
            {
                return false;
            }

            // The description is built from the expense account's name, so an account named Rent
            // gives "Pago de Rent".
            TransactionBuilder tB = new(null)
            {
                Type = TransactionType.ExpensePayment,
                Description = "Pago de " + ToAccount.Model.Name,
                Notes = Notes.TrimToNull(),
                TransactionDate = SelectedDate
            };
            // A payment of 150 gives -150 on the source account and +150 on the expense account,
            // so the movements sum to zero.
            tB.AddMovement(FromAccount.Model, -Amount);
            tB.AddMovement(ToAccount.Model, Amount);
            var transaction = tB.Create();

            navigationService.Close(this);
            WeakReferenceMessenger.Default.Send(new NotificationMessage("La transacción fue creada exitosamente"));
            Saved?.Invoke(this, new FormSavedEventArgs<Transaction>(transaction));
            return true;
        }

        private void SaveAndOther()
        {
            if (Save())
            {
                // Opened with no argument, so the next form starts without a preselected expense
                // account.
                navigationService.Navigate<HubExpensePaymentViewModel>();
            }
        }

        [Display(Name = "Descripción")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubExpensePaymentViewModel), nameof(ValidateAmount))]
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

        /// <summary>
        /// Only the sign is checked: 0 or -1 fail, and any positive amount passes.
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
            // Both selectors are refreshed before either count is checked. The source side is
            // tested first, so with no accounts of either kind only the cash-and-bank message
            // appears.
            ToAccount.Refresh();
            FromAccount.Refresh();
            if (FromAccount.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos una caja o un banco en el sistema para poder realizar pagos. Puedes crear una nueva caja desde la pantalla de \"Cajas\" o una nueva cuenta bancaria desde la pantalla de \"Bancos\" en configuración.", "No hay cajas ni cuentas bancarias en el sistema");
                return;
            }
            if (ToAccount.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos una cuenta de egreso en el sistema para poder realizar pagos. Puedes crear una nueva cuenta de egreso desde la pantalla de \"Egresos\" en configuración.", "No hay cuentas de egreso en el sistema");
                return;
            }

            var arg = e.Argument;
            // An Expense argument selects its account among the loaded expense accounts. If that
            // account is not listed, the selection becomes null.
            if (arg is Expense expense)
            {
                ToAccount.SelectedItem = ToAccount.Items.FirstOrDefault(a => a.Model.Id == expense.AccountId);
            }
        }
    }
}
