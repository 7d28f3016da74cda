/*
 * Records an adjustment that sets an account's balance, as of a chosen date, to an amount the user
 * enters. The balance up to that date is summed from the account's movements and cached in
 * selectedAccountBalanceBeforeDate until the account or the date changes. The setters of
 * SelectedAccount, Amount and SelectedDate raise change notices for the derived properties that
 * depend on them. On save, the inputs are validated and a zero adjustment or a future date is
 * refused; CreateTransaction then builds a two-movement transaction that moves the difference
 * between the selected account and an offsetting adjustment account. OnNavigatedTo loads the
 * accounts the user may pick.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Models;
using Velvelio.App.Builders;
using Velvelio.App.ViewModels.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using Velvelio.App.Messages;
using Velvelio.Database.Eloquent;
using System.Linq;
using FontAwesome.Sharp;
using System.Collections.Generic;
using System;

namespace Velvelio.App.ViewModels.Hub
{
    /// <summary>
    /// View model para ajustar el saldo de una cuenta. Esto se realiza mediante una transacción de tipo <see cref="TransactionType.AccountAdjustment"/>.
    /// </summary>
    public class HubAccountAdjustmentViewModel : ObservableValidator, INavigationPage
    {
        /// <summary>
        /// Computed lazily: when the cache is null it runs CalculateBalance. With no account
        /// selected the cache stays null and 0 is returned, so the query is tried again on the next
        /// read.
        /// </summary>
        public decimal SelectedAccountBalanceBeforeDate
        {
            get
            {
                if (selectedAccountBalanceBeforeDate == null)
                    CalculateBalance();
                return selectedAccountBalanceBeforeDate ?? 0;
            }
        }

        public string SelectedAccountBalanceBeforeDateText
        {
            get
            {
                if (selectedAccount == null)
                    return string.Empty;
                // Uses the current culture's currency format with two decimals, and shows nothing
                // until an account is chosen.
                return string.Format("Saldo a la fecha indicada: {0:C2}", SelectedAccountBalanceBeforeDate);
            }
        }

        /// <summary>
        /// Esta es la cuenta en la que se realizará el ajuste. Si se trata de una cuenta de método de pago, se ajustará la cuenta de cargos por medio de pago. De lo contrario, se ajsutará la cuenta de ajustes.
        /// </summary>
        public AccountViewModel AdjustmentAccount
        {
            // Evaluated on every read, so it may query the database and returns a new
            // AccountViewModel each time. For a payment method account it finds the payment method
            // whose AccountId matches and wraps that method's fees account, which is null when no
            // payment method is found. Every other case uses the account from
            // Account.GetAdjustmentsAccount.
            get
            {
                if (
                    selectedAccount != null &&
                    selectedAccount.Type == AccountType.PaymentMethodAccount
                )
                {
                    var paymentMethod = PaymentMethod.Select()
                        .Where("AccountId", selectedAccount.Model.Id)
                        .Get()
                        .FirstOrDefault();
                    return new AccountViewModel(paymentMethod?.FeesAccount);
                }

                return new AccountViewModel(Account.GetAdjustmentsAccount());
            }
        }
        public decimal AdjustmentAmount
        {
            get
            {
                // Equals Amount minus the balance at the date. With a balance of 150 and an Amount
                // of 100 it gives -(150 - 100) = -50, a decrease of 50; an Amount of 200 gives
                // +50.
                return -(SelectedAccountBalanceBeforeDate - Amount);
            }
        }

        public IRelayCommand SaveCommand { get; }
        public IRelayCommand CancelCommand { get; }

        /// <summary>
        /// Este evento se ejecuta cuando se guarda el formulario.
        /// </summary>
        public event EventHandler<FormSavedEventArgs<Transaction>>? Saved;

        public bool IsAccountSelected
        {
            get
            {
                return SelectedAccount != null;
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Cuenta de origen")]
        public AccountViewModel? SelectedAccount
        {
            get => selectedAccount;
            set
            {
                // Clearing the cache after the assignment makes the next read of
                // SelectedAccountBalanceBeforeDate query again for the new account. The notices
                // below refresh every property derived from the account.
                SetProperty(ref selectedAccount, value);
                selectedAccountBalanceBeforeDate = null;
                OnPropertyChanged(nameof(SelectedAccountBalanceBeforeDate));
                OnPropertyChanged(nameof(SelectedAccountBalanceBeforeDateText));
                OnPropertyChanged(nameof(SettlementPeriod));
                OnPropertyChanged(nameof(AdjustmentAmount));
                OnPropertyChanged(nameof(FinalBalance));
                OnPropertyChanged(nameof(IsAccountSelected));
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        public decimal Amount
        {
            get => amount;
            set
            {
                // Amount is the target balance, so only the derived adjustment and final balance
                // change here; the cached balance stays valid.
                SetProperty(ref amount, value);
                OnPropertyChanged(nameof(AdjustmentAmount));
                OnPropertyChanged(nameof(FinalBalance));
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha")]
        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                // A new date changes which transactions count toward the balance, so the cache is
                // cleared just as when the account changes.
                SetProperty(ref selectedDate, value);
                selectedAccountBalanceBeforeDate = null;
                OnPropertyChanged(nameof(SelectedAccountBalanceBeforeDate));
                OnPropertyChanged(nameof(SelectedAccountBalanceBeforeDateText));
                OnPropertyChanged(nameof(AdjustmentAmount));
                OnPropertyChanged(nameof(FinalBalance));
            }
        }

        [Display(Name = "Descripción")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string? Notes
        {
            get => notes;
            // The third argument makes SetProperty validate Notes immediately, so the
            // 255-character limit is checked as the user types.
            set => SetProperty(ref notes, value, true);
        }

        public decimal FinalBalance
        {
            get
            {
                // Adds the adjustment to the account's current balance, not to the balance at the
                // date. With no account the nullable sum is null and 0 is returned.
                var balance = SelectedAccount?.CurrentBalanceAmount + AdjustmentAmount;
                return balance ?? 0;
            }
        }

        public string SettlementPeriod
        {
            get
            {
                // Only supplier accounts get a settlement period text: it looks up the supplier
                // linked to the account and shows the label of its period. Any other account
                // yields an empty string.
                if (SelectedAccount != null && SelectedAccount.Type == AccountType.SupplierAccount)
                {
                    var supplier = Supplier.Where("AccountId", SelectedAccount.Model.Id).Get().FirstOrDefault();
                    var settlementPeriod = supplier?.SettlementPeriod;
                    return $"El período de liquidación es {SettlementPeriodViewModel.Find((SettlementPeriod)settlementPeriod!).Label}";
                }
                return string.Empty;
            }
        }


        public IEnumerable<AccountViewModel> AccountsList
        {
            get
            {
                return accountsList;
            }
            protected set => SetProperty(ref accountsList, value);
        }

        private AccountViewModel? selectedAccount;
        private decimal amount;
        private DateTime selectedDate = DateTime.Now;
        private string? notes = string.Empty;
        private IEnumerable<AccountViewModel> accountsList = Enumerable.Empty<AccountViewModel>();
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Cache for the balance up to SelectedDate; null means it has not been computed yet.
        /// </summary>
        public decimal? selectedAccountBalanceBeforeDate = null;


        /// <summary>
        /// Crea una nueva instancia de la clase <see cref="HubAccountAdjustmentViewModel"/>.
        /// </summary>
        /// <param name="navigationService">Este parámetro es automáticamente inyectado por la interfaz de usuario.</param>
        /// <param name="dialogService">Este parámetro es automáticamente inyectado por la interfaz de usuario.</param>
        public HubAccountAdjustmentViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.dialogService = dialogService;
            this.navigationService = navigationService;
            SaveCommand = new RelayCommand(() => Save());
            CancelCommand = new RelayCommand(Cancel);
        }

        private void Save()
        {
            // Checks the data annotations on the account, amount, date and notes; any error stops
            // the save before the business checks below.
            ValidateAllProperties();
            if (HasErrors) return;
            // A zero adjustment means Amount already equals the balance at the date, so the
            // transaction would change nothing.
            if (AdjustmentAmount == 0)
            {
                dialogService.ShowInfo("El monto del ajuste no puede ser cero", "No se puede realizar el ajuste");
                return;
            }
            if (SelectedDate > DateTime.Now)
            {
                dialogService.ShowInfo("La fecha seleccionada no puede ser mayor a la fecha actual", "No se puede realizar el ajuste");
                return;
            }
            // The transaction is saved before the notification, the Saved event and the close, so
            // listeners receive a persisted transaction. The page closes with a true result.
            var transaction = CreateTransaction();
            transaction.Save();
            WeakReferenceMessenger.Default.Send(new NotificationMessage("La transacción fue creada exitosamente"));
            Saved?.Invoke(this, new FormSavedEventArgs<Transaction>(transaction));
            navigationService.Close(this, true);
        }
        private void Cancel()
        {
            navigationService.Close(this, false);
        }

        private void CalculateBalance()
        {
            if (SelectedAccount == null)
                return;
            // Sums the amounts of every movement on the selected account whose transaction date is
            // on or before SelectedDate. Movements are joined to transactions to reach that date.
            selectedAccountBalanceBeforeDate = Movement.Select()
                .From("Movements as m")
                .Join("Transactions as t", "t.Id", "m.TransactionId", "=", "inner join")
                .Where("m.AccountId", SelectedAccount.Model.Id)
                .Where("t.TransactionDate", "<=", SelectedDate)
                .Sum<decimal>("m.Amount");
        }

        /// <summary>
        /// Crea y devuelve una nueva transacción con base en los datos capturados
        /// </summary>
        /// <returns>Una instancia <see cref="Transaction"/> representando el movimiento capturado</returns>
        public Transaction CreateTransaction()
        {
            var builder = new TransactionBuilder()
            {
                Type = TransactionType.AccountAdjustment,
                TransactionDate = SelectedDate,
                Description = "Ajuste de cuenta",
                Notes = Notes.TrimToNull(),
            };
            // Reading the balance once means both movements are computed from the same value. The
            // selected account receives Amount minus the balance and the adjustment account
            // receives the opposite, so the two movements sum to zero; with a balance of 150 and
            // an Amount of 100 they are -50 and +50. SelectedAccount must be set, which Save
            // ensures through the Required check.
            var accountBalance = this.SelectedAccountBalanceBeforeDate;
            builder.AddMovement(SelectedAccount!.Model, -(accountBalance - Amount));
            builder.AddMovement(AdjustmentAccount, accountBalance - Amount);
            return builder.Create();
        }

        public string Title
        {
            get
            {
                return "Ajuste de cuenta";
            }
        }

        public IconChar Icon
        {
            get
            {
                return IconChar.MoneyCheckAlt;
            }
        }

        private void RefreshAccountsList()
        {
            // Excludes client debt, client deposit, adjustments, payment method fees, cash
            // differences, cash and income accounts. It then keeps only accounts whose permission
            // level is Default and sorts them by name.
            var list = Account.NewQuery()
                .WhereNot("Type", AccountType.ClientDebtAccount)
                .WhereNot("Type", AccountType.ClientDepositAccount)
                .WhereNot("Type", AccountType.AdjustmentsAccount)
                .WhereNot("Type", AccountType.PaymentMethodFeesAccount)
                .WhereNot("Type", AccountType.CashDifferencesAccount)
                .WhereNot("Type", AccountType.CashAccount)
                .WhereNot("Type", AccountType.IncomeAccount)
                .Get()
                .Select(account =>
                {
                    return new AccountViewModel(account);
                })
                .Where(a => a.PermissionLevel == AccountPermissionLevel.Default)
                .ToList();

            list.Sort((a, b) => a.Name.CompareTo(b.Name));
            // The property is assigned, so PropertyChanged is raised for AccountsList.
            AccountsList = list;
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // The account list is reloaded on every navigation to this page.
            RefreshAccountsList();
        }
    }
}
