/*
 * Drives a form that settles a payment method: it sums the movements on the method's account up to
 * a chosen date, lets the user enter the amount deposited into a bank account, and books the
 * difference as fees. Setting PaymentMethod or ToDate clears the cached sales total and raises
 * change notifications, so the dependent read-only properties recompute when next read.
 * OnNavigatedTo must run first, because it loads the selectable payment methods and banks and
 * blocks the page when either list is empty. Save validates the form, writes one balanced
 * transaction inside a database transaction, sends a notification and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Humanizer;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.Builders;
using Rollbar;

namespace Velvelio.App.ViewModels.Hub
{
    public class HubPaymentMethodSettlementViewModel : ObservableValidator, INavigationPage
    {
        private string notes;
        private DateTime toDate;
        private decimal amount;
        /// <summary>
        /// Cache for TotalSalesAmount, where null means the next read must recompute it; the
        /// PaymentMethod and ToDate setters clear it.
        /// </summary>
        private decimal? totalSalesAmount;
        private PaymentMethod paymentMethod;
        private Bank bank;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private string paymentMethodInfoText;

        // Data lists
        private IList<PaymentMethod> paymentMethodsList;
        private IList<Bank> banksList;

        public IconChar Icon => IconChar.ExchangeAlt;
        public string Title => "Liquidación de método de pago";

        public decimal NegativeTotalSalesAmount => -TotalSalesAmount;
        /// <summary>
        /// Computed once and then cached. With no payment method or account it caches 0 until
        /// PaymentMethod changes. A positive sum of movements on the account gives a negative
        /// total.
        /// </summary>
        public decimal TotalSalesAmount => totalSalesAmount ??= GetTotalSalesAmount() ?? 0;
        /// <summary>
        /// Fees are what the account holds minus what reaches the bank: with movements summing to
        /// 1000, TotalSalesAmount is -1000, and an Amount of 970 gives 1000 - 970 = 30.
        /// </summary>
        public decimal FeesAmount => -TotalSalesAmount - Amount;
        public decimal NegativeFeesAmount => -FeesAmount;
        public decimal FeesAmountNegative => -FeesAmount;

        public IRelayCommand SaveCommand { get; }
        public string SaveButtonText => "Guardar liquidación";
        public IRelayCommand CancelCommand { get; }

        public string PaymentMethodInfoText
        {
            get => paymentMethodInfoText;
            protected set => SetProperty(ref paymentMethodInfoText, value);
        }

        public IRelayCommand OpenSalesDetailsCommand { get; }

        public HubPaymentMethodSettlementViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            SaveCommand = new RelayCommand(Save, CanSave);
            CancelCommand = new RelayCommand(Cancel);
            OpenSalesDetailsCommand = new RelayCommand(OpenSalesDetails);
        }

        private decimal? GetTotalSalesAmount()
        {
            if (PaymentMethod == null || PaymentMethod.Account == null)
                return null;

            // Sums every movement on the payment method's account whose transaction date is on or
            // before ToDate. ToDate already sits at the last tick of its day, so the whole day
            // counts.
            var query = Movement.Select()
                .Join("Transactions", "Movements.TransactionId", "Transactions.Id")
                .Where("AccountId", PaymentMethod.Account.Id)
                .Where("Transactions.TransactionDate", "<=", ToDate);

            // Negated so that the result, posted as a movement by CreateTransaction, brings the
            // account's movements to a sum of zero.
            return -query.Sum<decimal>("Movements.Amount");
        }

        private void OpenSalesDetails()
        {
            if (PaymentMethod == null)
                return;

            // The range runs from one day before the payment method's creation up to ToDate, and
            // the list opens in a new tab.
            var request = new AccountTransactionsListRequest(
                PaymentMethod.Account,
                PaymentMethod.CreatedAt.AddDays(-1),
                toDate);

            navigationService.Navigate<AccountTransactionsMasterViewModel>(request,
                NavigationRoutingMode.NewTab);
        }

        private void Cancel()
        {
            navigationService.Close(this, false);
        }

        private void Save()
        {
            // Runs before the null checks, so every field shows its errors even when a dialog
            // returns early. This is also where Amount's rules first get checked, because its
            // setter does not validate.
            ValidateAllProperties();

            if (PaymentMethod == null)
            {
                dialogService.ShowError("Por favor seleccione un método de pago a liquidar.", "Complete los datos");
                return;
            }

            if (Bank == null)
            {
                dialogService.ShowError("Por favor seleccione un banco donde se depositará el dinero.", "Complete los datos");
                return;
            }

            // Catches the remaining attribute errors, such as Notes over 255 characters or a zero
            // or negative Amount.
            if (HasErrors)
                return;

            // The movements are written together inside DB.Transaction, and the notification is
            // sent and the batched messenger flushed only after it returns.
            DB.Transaction(() => { return CreateTransaction(); });

            BatchedMessenger.Default.Send(new NotificationMessage($"La liquidación fue creada exitosamente"));
            BatchedMessenger.Default.FlushMessages();

            if (Constants.Environment == "production")
                RollbarLocator.RollbarInstance.Info("Payment method settlement created");

            navigationService.Close(this);
        }

        private Transaction CreateTransaction()
        {
            // The builder gets the same batched messenger that Save flushes afterwards. The
            // transaction is dated 23:59:59 on ToDate, which falls inside the range
            // GetTotalSalesAmount summed.
            var builder = new TransactionBuilder(BatchedMessenger.Default)
            {
                Type = TransactionType.PaymentMethodSettlement,
                Description = "Liquidación de " + PaymentMethod.Name,
                Notes = StringUtils.TrimToNull(Notes),
                TransactionDate = new DateTime(ToDate.Year, ToDate.Month,
                    ToDate.Day, 23, 59, 59)
            };

            // The movements sum to zero: with TotalSalesAmount -1000 and Amount 970 they are
            // -1000, 970 and 30. The fees movement is skipped when Amount equals the whole total.
            builder.AddMovement(PaymentMethod.Account, TotalSalesAmount);
            builder.AddMovement(Bank.Account, Amount);

            if (FeesAmount != 0)
            {
                builder.AddMovement(PaymentMethod.FeesAccount, FeesAmount);
            }

            return builder.Create();
        }

        public IList<PaymentMethod> PaymentMethodsList
        {
            get => paymentMethodsList;
            protected set => SetProperty(ref paymentMethodsList, value);
        }

        public IList<Bank> BanksList
        {
            get => banksList;
            protected set => SetProperty(ref banksList, value);
        }

        [Display(Name = "Notas")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        private Transaction GetLastSettlement()
        {
            if (PaymentMethod == null || PaymentMethod.Account == null)
                return null;

            // Finds the most recent unvoided settlement that has a negative movement on this
            // payment method's account. That is the side CreateTransaction posts TotalSalesAmount
            // to when the account had a positive balance.
            return Transaction
                .Select()
                .Where("Type", TransactionType.PaymentMethodSettlement)
                .WhereNull("VoidedByTransactionId")
                .Join("Movements", "Transactions.Id", "Movements.TransactionId")
                .Where("Movements.AccountId", PaymentMethod.Account.Id)
                .Where("Movements.Amount", "<", 0)
                .OrderByDesc("Transactions.TransactionDate")
                .FirstOrDefault();
        }

        public string LastSettlementText
        {
            get
            {
                if (PaymentMethod == null)
                    return "";

                // Queried on every read. PaymentMethod's setter raises the change, so the text
                // refreshes when the method changes.
                var settlement = GetLastSettlement();

                if (settlement == null)
                    return "No hay liquidaciones anteriores";

                return "La última liquidación de " + PaymentMethod.Account.Name
                    + " fue " + new DateTimeOffset(settlement.TransactionDate).Humanize(DateTimeOffset.Now)
                    + " " + String.Format("({0:dd/MM/yyyy})", settlement.TransactionDate);
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Método de pago")]
        public PaymentMethod PaymentMethod
        {
            get => paymentMethod;
            set
            {
                // Validates on set. On a change the sales total cache is cleared, so the next read
                // of any dependent property re-queries for the new account.
                if (SetProperty(ref paymentMethod, value, true))
                {
                    OnPropertyChanged(nameof(TotalSalesInfoText));
                    OnPropertyChanged(nameof(IsPaymentMethodSelected));
                    OnPropertyChanged(nameof(LastSettlementText));
                    totalSalesAmount = null;
                    OnPropertyChanged(nameof(NegativeTotalSalesAmount));
                    OnPropertyChanged(nameof(NegativeFeesAmount));
                    OnPropertyChanged(nameof(AmountWarningText));
                }
            }
        }

        public bool IsPaymentMethodSelected => PaymentMethod != null;

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Cuenta bancaria")]
        public Bank Bank
        {
            get => bank;
            set
            {
                // The balance is read once, when a non-null bank is chosen. Clearing the bank
                // leaves the old text stored, but the getter then returns an empty string.
                if (SetProperty(ref bank, value, true) && value != null)
                {
                    decimal currentBalance = value.Account.GetCurrentBalance();

                    BankAccountInfoText = String.Format("Saldo actual: {0:C}", currentBalance);
                }
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubPaymentMethodSettlementViewModel), "ValidateAmount")]
        [Range(0, Int32.MaxValue, ErrorMessage = "No se pueden ingresar valores negativos")]
        public decimal Amount
        {
            get => amount;
            set 
            {
                // Set without validation; the Range and ValidateAmount rules apply when Save runs.
                if(SetProperty(ref amount, value))
                {
                    OnPropertyChanged(nameof(FeesAmount));
                    OnPropertyChanged(nameof(NegativeFeesAmount));
                    OnPropertyChanged(nameof(AmountWarningText));
                }
            }
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha hasta")]
        public DateTime ToDate 
        { 
            get => toDate; 
            set
            {
                // Normalizes any time to the last tick of its day, so 10:30 becomes
                // 23:59:59.9999999 on the same day. Setting another time on the same day is
                // therefore not a change.
                value = value.Date.AddDays(1).AddTicks(-1);

                if (SetProperty(ref toDate, value, true))
                {
                    totalSalesAmount = null;
                    OnPropertyChanged(nameof(NegativeTotalSalesAmount));
                    OnPropertyChanged(nameof(NegativeFeesAmount));
                    OnPropertyChanged(nameof(TotalSalesInfoText));
                    OnPropertyChanged(nameof(DateErrorText));
                    OnPropertyChanged(nameof(AmountWarningText));
                }
            }
        }

        public string DateErrorText 
        { 
            get
            {
                // Compares the current time against toDate, which sits at the end of its day.
                if (toDate > DateTime.Now)
                {
                    return "La fecha hasta no puede ser mayor a la fecha actual";
                }
                return "";
            }
        }

        public string AmountWarningText
        {
            get
            {
                // An Amount above the absolute sales total, such as 1100 against -1000, would make
                // FeesAmount negative. Here it only produces warning text and does not block
                // saving.
                if (amount > -TotalSalesAmount)
                {
                    return "La cantidad ingresada es mayor al total de ventas.";
                }
                return "";
            }
        }

        private bool showSalesWarning;

        public bool ShowSalesWarning
        {
            get => showSalesWarning;
            set
            {
                if(SetProperty(ref showSalesWarning, value))
                {
                    // CanSave reads this flag, so the command is told to re-query whenever the
                    // flag changes.
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        // Getters

        public string TotalSalesInfoText =>
            String.Format("Hasta el {0:dd/MM/yyyy}", toDate);

        private string bankAccountInfoText;

        public string BankAccountInfoText
        {
            get
            {
                // Checked in order: no bank gives an empty string, a hidden balance replaces the
                // stored text, and otherwise the text set by the Bank setter is returned.
                if (Bank == null)
                    return "";

                if (Bank.Account.IsBalanceHidden())
                    return "El saldo de esta cuenta está oculto.";

                return bankAccountInfoText;
            }
            protected set => SetProperty(ref bankAccountInfoText, value);
        }

        public string BusinessName { get; protected set; }

        // Validators

        public static ValidationResult ValidateAmount(decimal amount, ValidationContext _)
        {
            // Called through the CustomValidation attribute on Amount. Together with Range, only
            // amounts above zero and up to Int32.MaxValue pass.
            if (amount == 0)
            {
                return new ValidationResult("El monto no puede ser cero");
            }
            return ValidationResult.Success;
        }

        // Navigation Lifecycle

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Loads each method's Account eagerly, because totals, the last-settlement query and
            // the movements all use PaymentMethod.Account.
            PaymentMethodsList = PaymentMethod.NewQuery()
                .WithRelation("Account")
                .Get()
                .ToList();

            // Keeps only banks whose account the current user does not have at the Locked
            // permission level.
            BanksList = Bank.All()
                .Where(b => Auth.User().GetPermissionLevel(b.Account.Id) != AccountPermissionLevel.Locked)
                .ToList();

            // Payment methods are checked before banks. Either empty list cancels navigation with
            // an info dialog and skips loading BusinessName.
            if (PaymentMethodsList.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos un medio de pago en el sistema" +
                    " para poder crear una liquidación de medio de pago. Puedes crear un" +
                    " nuevo medio de pago desde la pantalla de \"Medios de pago\"" +
                    " en configuración.", "No hay medios de pago en el sistema");
                return;
            }

            if (BanksList.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos una cuenta bancaria en el sistema" +
                    " para poder crear un depósito bancario de cliente. Puedes crear una" +
                    " nueva cuenta bancaria desde la pantalla de \"Bancos\"" +
                    " en configuración.", "No hay cuentas bancarias en el sistema");
                return;
            }

            BusinessName = SharedValue.GetBusinessName();
        }

        private bool CanSave()
        {
            // Save is disabled only while ShowSalesWarning is true; all other checks happen inside
            // Save.
            return !ShowSalesWarning;
        }
    }
}
