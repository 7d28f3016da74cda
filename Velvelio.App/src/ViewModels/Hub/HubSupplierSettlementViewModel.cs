/*
 * Records a settlement with a supplier: the user picks a supplier, a cutoff date and an amount
 * paid from a bank or cash account. Choosing a supplier sets the cutoff to the end of its last
 * settlement period and clears the cached total. The total is the supplier account's movements up
 * to the cutoff, queried lazily and kept until the supplier or date changes. Fees are that total
 * minus the amount paid. Save validates, then inside a database transaction builds a
 * SupplierSettlement transaction with movements on the supplier, payment and, when fees are
 * nonzero, income accounts. It then notifies and closes the page.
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
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Masters;
using Velvelio.Database;
using Rollbar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Velvelio.App.ViewModels.Hub
{
    public class HubSupplierSettlementViewModel : ObservableValidator, INavigationPage
    {
        public IconChar Icon => IconChar.ExchangeAlt;
        public string Title => "Liquidación de organismo";

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Organismo")]
        public SupplierViewModel? Supplier
        {
            get => supplier;
            set
            {
                // The cutoff is written to the toDate field, not through ToDate, so the ToDate
                // setter's end-of-day rounding and notifications don't run; this block raises them
                // itself. It also clears the cached total so the next read of TotalSalesAmount
                // queries again for the new supplier.
                if (SetProperty(ref supplier, value))
                {
                    toDate = GetSettlementDate();
                    OnPropertyChanged(nameof(ToDate));
                    OnPropertyChanged(nameof(TotalSalesInfoText));
                    OnPropertyChanged(nameof(IsSupplierSelected));
                    OnPropertyChanged(nameof(LastSettlementText));
                    totalSalesAmount = null;
                    OnPropertyChanged(nameof(TotalSalesAmount));
                    OnPropertyChanged(nameof(FeesAmount));
                    OnPropertyChanged(nameof(AmountWarningText));
                }
            }
        }

        public bool IsSupplierSelected => Supplier is not null;

        public decimal TotalSalesAmount
        {
            // Computed on first read and cached until Supplier or ToDate resets the field; with no
            // supplier, or a supplier without an account, the query returns null and 0 is cached.
            get => totalSalesAmount ??= GetTotalSalesAmount() ?? 0;
        }

        [Display(Name = "Notas")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        /// <summary>
        /// Together the attributes allow only positive amounts: ValidateAmount rejects zero and
        /// Range rejects negatives.
        /// </summary>
        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubSupplierSettlementViewModel), nameof(ValidateAmount))]
        [Range(0, int.MaxValue, ErrorMessage = "No se pueden ingresar valores negativos")]
        public decimal Amount
        {
            get => amount;
            set
            {
                if (SetProperty(ref amount, value, true))
                {
                    OnPropertyChanged(nameof(AmountNegative));
                    OnPropertyChanged(nameof(FeesAmount));
                    OnPropertyChanged(nameof(AmountWarningText));
                }
            }
        }

        /// <summary>
        /// Example: total 1000 and amount 950 give fees 50. An amount above the total gives
        /// negative fees, which AmountWarningText reports but Save does not check.
        /// </summary>
        public decimal FeesAmount => TotalSalesAmount - Amount;

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha hasta")]
        public DateTime ToDate
        {
            get => toDate;
            set
            {
                // Moves any picked time to the last tick of that day, e.g. 10:30 becomes
                // 23:59:59.9999999, so the sales query's "<= ToDate" covers the whole day.
                value = value.Date.AddDays(1).AddTicks(-1);
                if (SetProperty(ref toDate, value, true))
                {
                    totalSalesAmount = null;
                    OnPropertyChanged(nameof(TotalSalesAmount));
                    OnPropertyChanged(nameof(TotalSalesInfoText));
                    OnPropertyChanged(nameof(FeesAmount));
                    OnPropertyChanged(nameof(DateErrorText));
                    OnPropertyChanged(nameof(AmountWarningText));
                }
            }
        }

        public string DateErrorText
        {
            get
            {
                // Because ToDate always ends at the last tick of its day, picking today already
                // counts as later than now, so yesterday is the latest date that passes.
                if (ToDate > DateTime.Now)
                {
                    return "La fecha hasta no puede ser mayor a la fecha actual";
                }
                return "";
            }
        }
        public decimal AmountNegative => -Amount;

        public string AmountWarningText
        {
            get
            {
                if(Amount > TotalSalesAmount)
                {
                    return "El monto ingresado es mayor que el total de trámites.";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool ShowSalesWarning
        {
            get => showSalesWarning;
            set
            {
                if (SetProperty(ref showSalesWarning, value))
                {
                    // SaveCommand can execute only while ShowSalesWarning is false, so the button
                    // must re-query its state on every change.
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Payment can come only from bank or cash accounts.
        /// </summary>
        public AccountSelectorViewModel PaymentAccount { get; } = new AccountSelectorViewModel(AccountType.BankAccount, AccountType.CashAccount);

        public IReadOnlyList<SupplierViewModel> SuppliersList { get; private set; } = new List<SupplierViewModel>();
        public string BusinessName { get; protected set; } = string.Empty;

        public string TotalSalesInfoText
        {
            get => $"Hasta el {ToDate:dd/MM/yyyy}";
        }

        private string bankAccountInfoText = "";
        public string BankAccountInfoText
        {
            get => bankAccountInfoText;
            protected set => SetProperty(ref bankAccountInfoText, value);
        }

        public IRelayCommand SaveCommand { get; }
        public string SaveButtonText => "Guardar liquidación";
        public IRelayCommand CancelCommand { get; }
        public IRelayCommand OpenSalesDetailsCommand { get; }

        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;

        private bool showSalesWarning;
        private DateTime toDate;
        private decimal amount;
        private decimal? totalSalesAmount;
        private SupplierViewModel? supplier;
        private string notes = string.Empty;

        public HubSupplierSettlementViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            SaveCommand = new RelayCommand(Save, () => !ShowSalesWarning);
            CancelCommand = new RelayCommand(Cancel);
            OpenSalesDetailsCommand = new RelayCommand(OpenSalesDetails);
        }

        private decimal? GetTotalSalesAmount()
        {
            if (Supplier is null || Supplier.Model.Account is null)
            {
                return null;
            }
            // Joins movements to their transactions and sums the supplier account's amounts dated
            // up to ToDate, then negates the sum. Earlier settlements' positive movements are
            // included, so only the unsettled part remains. Example: movements -600 and -400 give
            // a total of 1000.
            decimal amount = -Movement.Select()
                .Join($"{nameof(Transaction)}s", $"{nameof(Movement)}s.{nameof(Movement.TransactionId)}", $"{nameof(Transaction)}s.{nameof(Transaction.Id)}")
                .Where(nameof(Movement.AccountId), Supplier.Model.Account.Id)
                .Where($"{nameof(Transaction)}s.{nameof(Transaction.TransactionDate)}", "<=", ToDate)
                .Sum<decimal>($"{nameof(Movement)}s.{nameof(Movement.Amount)}");
            return amount;
        }

        private void OpenSalesDetails()
        {
            if (Supplier is null)
            {
                return;
            }
            // Lists the supplier account's transactions in a new tab, from one day before the
            // supplier was created up to the current cutoff.
            var request = new AccountTransactionsListRequest(Supplier.Model.Account, Supplier.Model.CreatedAt.AddDays(-1), toDate);
            navigationService.Navigate<AccountTransactionsMasterViewModel>(request, NavigationRoutingMode.NewTab);
        }

        private void Cancel()
        {
            navigationService.Close(this, false);
        }

        private void Save()
        {
            // Runs attribute validation first so errors show on the form. The supplier check comes
            // before HasErrors, so a missing supplier gets its own dialog.
            ValidateAllProperties();
            if (Supplier is null)
            {
                dialogService.ShowInfo($"No se seleccionó un organismo. Seleccione un organismo.", "Complete los datos");
                return;
            }
            if (HasErrors)
            {
                return;
            }
            if (PaymentAccount.Model is null)
            {
                dialogService.ShowInfo("No seleccionó una cuenta de pago. Seleccione una cuenta de pago.", "No se puede liquidar");
                return;
            }
            // Repeats the DateErrorText check as a hard stop before anything is written.
            if (ToDate > DateTime.Now)
            {
                dialogService.ShowInfo("La fecha hasta no puede ser mayor a la fecha actual.", "No se puede liquidar");
                return;
            }
            // The builder receives BatchedMessenger.Default. The success notification is queued
            // there after the database work, then the queue is flushed.
            DB.Transaction(() => CreateTransaction());
            BatchedMessenger.Default.Send(new NotificationMessage("La liquidación fue creada exitosamente"));
            BatchedMessenger.Default.FlushMessages();
            // Rollbar logging happens only when the environment constant is "production".
            if (Constants.Environment == "production")
            {
                RollbarLocator.RollbarInstance.Info("Supplier settlement created");
            }
            navigationService.Close(this);
        }

        private Transaction CreateTransaction()
        {
            var builder = new TransactionBuilder(BatchedMessenger.Default)
            {
                Type = TransactionType.SupplierSettlement,
                Description = $"Liquidación de {Supplier!.Model.Name}",
                Notes = StringUtils.TrimToNull(Notes),
                TransactionDate = new DateTime(ToDate.Year, ToDate.Month, ToDate.Day, 23, 59, 59),
            };
            // The movements sum to zero. Example: total 1000, paid 950 gives supplier +1000,
            // payment -950 and income -50. The +1000 brings the supplier account's sum up to the
            // cutoff to zero.
            builder.AddMovement(Supplier.Model.Account!, TotalSalesAmount);
            builder.AddMovement(PaymentAccount.Model!, -Amount);
            // The fees movement is skipped when the amount equals the total. A payment above the
            // total makes this an income movement with a positive amount.
            if (FeesAmount != 0)
            {
                var account = Account.GetIncomeAccount();
                builder.AddMovement(account, -FeesAmount);
            }
            return builder.Create();
        }

        /// <summary>
        /// Finds the newest non-voided SupplierSettlement by TransactionDate that has a positive
        /// movement on this supplier's account.
        /// </summary>
        private Transaction? GetLastSettlement()
        {
            if (Supplier is null || Supplier.Model.Account is null)
            {
                return null;
            }
            return Transaction.Select()
                .Where(nameof(Transaction.Type), TransactionType.SupplierSettlement)
                .WhereNull(nameof(Transaction.VoidedByTransactionId))
                .Join($"{nameof(Movement)}s", $"{nameof(Transaction)}s.{nameof(Transaction.Id)}", $"{nameof(Movement)}s.{nameof(Movement.TransactionId)}")
                .Where($"{nameof(Movement)}s.{nameof(Movement.AccountId)}", Supplier.Model.Account.Id)
                .Where($"{nameof(Movement)}s.{nameof(Movement.Amount)}", ">", 0)
                .OrderByDesc($"{nameof(Transaction)}s.{nameof(Transaction.TransactionDate)}")
                .FirstOrDefault();
        }

        private DateTime GetSettlementDate()
        {
            // Takes the end of the last month, fortnight or week from the supplier's period. With
            // no supplier or any other period it falls back to the last tick of yesterday.
            var date = Supplier?.Model.SettlementPeriod switch
            {
                SettlementPeriod.Monthly => DateRangeViewModel.LastMonth.EndDate,
                SettlementPeriod.Fortnightly => DateRangeViewModel.LastFortnight.EndDate,
                SettlementPeriod.Weekly => DateRangeViewModel.LastWeek.EndDate,
                _ => null
            };
            return date ?? DateTime.Now.Date.AddTicks(-1);
        }

        public string LastSettlementText
        {
            get
            {
                if (Supplier is null)
                {
                    return "";
                }
                // Runs a database query on every read of this property, which the Supplier setter
                // triggers through its notification.
                var lastSettlement = GetLastSettlement();
                if (lastSettlement is null)
                {
                    return "No hay liquidaciones anteriores";
                }
                else
                {
                    // Humanize gives a relative phrase against now, followed by the exact date.
                    // Account is non-null here, because GetLastSettlement returns null without
                    // one.
                    return $"La última liquidación de {Supplier.Model.Account!.Name} fue {((DateTimeOffset)lastSettlement.TransactionDate).Humanize((DateTimeOffset)DateTime.Now)} " +
                        $"({lastSettlement.TransactionDate:dd/MM/yyyy})";
                }
            }
        }

        /// <summary>
        /// Static so CustomValidation can call it. Only zero is rejected here; negatives are left
        /// to the Range attribute.
        /// </summary>
        public static ValidationResult? ValidateAmount(decimal amount, ValidationContext context)
        {
            if (amount == 0)
            {
                return new ValidationResult("El monto no puede ser cero");
            }
            return ValidationResult.Success;
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Refreshes the payment accounts before the count check, so the check sees the current
            // accounts. Accounts are checked before suppliers, so at most one dialog appears and
            // BusinessName is set only when navigation proceeds.
            PaymentAccount.Refresh();
            SuppliersList = Models.Supplier.All()
                .OrderBy(x => x.Name)
                .Select(x => new SupplierViewModel(x))
                .ToList();
            if (PaymentAccount.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos una caja o cuenta bancaria en el sistema para poder crear un pago a organismo. " +
                    $"Puedes crear una nueva caja desde la pantalla de \"Cajas\" o cuenta bancaria desde la pantalla de \"Bancos\" en configuración.",
                    $"No hay cajas ni cuentas bancarias en el sistema");
                return;
            }
            if (SuppliersList.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos un organismo en el sistema para poder crear un pago a organismo. " +
                    $"Puedes crear un nuevo organismo desde la pantalla de \"Organismos\" en configuración.",
                    $"No hay organismos en el sistema");
                return;
            }
            BusinessName = SharedValue.GetBusinessName();
        }
    }
}
