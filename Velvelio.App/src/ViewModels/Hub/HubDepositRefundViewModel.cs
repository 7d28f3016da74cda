/*
 * Drives the form that returns money held in a client deposit. The user picks a client, then one
 * of that client's deposits. Saving records a refund transaction that moves the amount out of a
 * bank or cash account and into the deposit's own account. The setters chain together: choosing a
 * client reloads the deposit list, and choosing a deposit fills in the amount and the source
 * account. OnNavigatedTo must run first, because it loads the account selector and the client
 * list. When the form is opened with a deposit, DepositIsPreselected locks it to that deposit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.Database;
using FontAwesome.Sharp;
using Velvelio.App.Navigation;
using Velvelio.App.Builders;
using Velvelio.App.Services;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Controls;
using System.ComponentModel.DataAnnotations;
using System;
using System.Linq;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;

namespace Velvelio.App.ViewModels.Hub
{
    public class HubDepositRefundViewModel : ObservableValidator, INavigationPage, IDepositSelector
    {
        private decimal amount;
        private ClientViewModel client;
        private DepositViewModel deposit;
        private string notes = string.Empty;
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private DateTime selectedDate = DateTime.Now;
        /// <summary>
        /// Backing store for DepositsList. RefreshDeposits replaces the whole list instead of
        /// changing it in place, so it must raise the change notification for DepositsList itself.
        /// </summary>
        private List<DepositViewModel> depositsList = new List<DepositViewModel>();

        public IconChar Icon => IconChar.ExchangeAlt;
        public string Title => "Reembolso de depósito de cliente";
        public IRelayCommand SaveCommand { get; }
        public string SaveButtonText => "Guardar reembolso a cliente";
        public IRelayCommand CancelCommand { get; }
        /// <summary>
        /// Only bank and cash accounts are offered as the place the refunded money comes from.
        /// </summary>
        public AccountSelectorViewModel SourceAccount { get; } = new AccountSelectorViewModel(AccountType.BankAccount, AccountType.CashAccount);
        public List<ClientViewModel> Clients { get; private set; } = new List<ClientViewModel>();
        /// <summary>
        /// Its can-execute delegate returns false, so any control bound to it stays disabled.
        /// </summary>
        public IRelayCommand NewDepositCommand { get; } = new RelayCommand(() => { }, () => false);

        [Required]
        public DepositViewModel Deposit
        {
            get => deposit; set
            {
                // Only a real change to a non-null deposit fills the dependent fields, so clearing
                // the deposit keeps the last amount and account. Example: a deposit with 500
                // available sets Amount to 500. The source account becomes the deposit's
                // destination account, or the first listed account when the deposit has none.
                if (SetProperty(ref deposit, value) && value != null)
                {
                    Amount = value.AvailableAmount;
                    SourceAccount.SelectedItem = value.DestinationAccount == null ? SourceAccount.Items.FirstOrDefault() : new AccountViewModel(value.DestinationAccount);
                }
            }
        }

        [Required]
        public ClientViewModel Client
        {
            get => client; set
            {
                // Every change of client reloads the deposit list, which may then pick or clear
                // the deposit.
                if (SetProperty(ref client, value))
                {
                    RefreshDeposits();
                }
            }
        }

        public string Notes { get => notes; set => SetProperty(ref notes, value); }
        public IEnumerable<DepositViewModel> DepositsList => depositsList;
        public IRelayCommand ClearDepositCommand { get; }
        public IRelayCommand<DepositViewModel> SelectDepositCommand { get; }
        public bool DepositIsPreselected { get; private set; }

        public HubDepositRefundViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            SaveCommand = new RelayCommand(Save);
            CancelCommand = new RelayCommand(Cancel);
            // Clearing is allowed only when the deposit was not handed in at navigation.
            ClearDepositCommand = new RelayCommand(() => Deposit = null, () => !DepositIsPreselected);
            SelectDepositCommand = new RelayCommand<DepositViewModel>((deposit) => Deposit = deposit);
        }

        private void Cancel()
        {
            navigationService.Close(this, false);
        }

        private void Save()
        {
            // Runs the data-annotation checks, including ValidateAmount against the deposit
            // currently chosen. The account selector keeps its own errors, so it is validated
            // separately.
            ValidateAllProperties();
            SourceAccount.Validate();
            if (HasErrors || SourceAccount.HasErrors || Deposit == null)
            {
                return;
            }

            // The two movements are equal and opposite, so the transaction balances: a refund of
            // 200 gives -200 on the source account and +200 on the deposit's account.
            DB.Transaction(() =>
            {
                var clientName = Deposit.Client.NameWithoutParens;
                // The reference is appended in parentheses only when present; a reference ABC adds
                // " (ABC)" after the client name.
                var clientRef = Deposit.Reference == null ? "" : " (" + Deposit.Reference + ")";
                TransactionBuilder tB = new TransactionBuilder(BatchedMessenger.Default)
                {
                    Type = TransactionType.DepositRefund,
                    Description = "Reembolso a " + clientName + clientRef,
                    TransactionDate = SelectedDate,
                    Notes = Notes
                };
                tB.AddMovement(SourceAccount.Model, -Amount);
                tB.AddMovement(Deposit.Model.Account, Amount);
                return tB.Create();
            });

            // The notification goes to the same messenger the builder was given, and FlushMessages
            // is called only after DB.Transaction has returned.
            BatchedMessenger.Default.Send(new NotificationMessage("El reembolso a cliente se ha guardado correctamente."));
            BatchedMessenger.Default.FlushMessages();

            navigationService.Close(this);
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Monto")]
        [CustomValidation(typeof(HubDepositRefundViewModel), nameof(ValidateAmount))]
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
        /// Checks run in order and the first failure wins: no deposit, more than the deposit holds,
        /// negative, zero. Negatives are caught first, so the last check only fires for exactly 0.
        /// Example with 500 available: 600 fails the second check, -5 the third, 0 the fourth, and
        /// 300 passes.
        /// </summary>
        public static ValidationResult? ValidateAmount(decimal price, ValidationContext context)
        {
            var vm = (HubDepositRefundViewModel)context.ObjectInstance;

            if (vm.Deposit == null)
            {
                return new ValidationResult("Debes seleccionar un depósito.");
            }
                
            if (price > vm.Deposit.AvailableAmount)
            {
                return new ValidationResult("El monto a pagar es mayor al disponible en el depósito.");
            }

            if (price < 0)
            {
                return new ValidationResult("El monto a pagar no puede ser negativo.");
            }

            if (price <= 0)
            {
                return new ValidationResult("El monto a pagar no puede ser cero.");
            }

            return ValidationResult.Success;
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            SourceAccount.Refresh();
            if (SourceAccount.Items.Count == 0)
            {
                e.PreventNavigation();
                dialogService.ShowInfo("Se requiere que haya al menos un cliente en el sistema para poder crear un reembolso a cliente. Puedes crear un nuevo cliente desde la pantalla de \"Clientes\".", "No hay clientes en el sistema");
                return;
            }

            // Clients are sorted by name and a blank ClientViewModel is placed at the front of the
            // list.
            Clients = Velvelio.App.Models.Client.All().OrderBy(c => c.Name).Select(c => new ClientViewModel(c)).Prepend(new ClientViewModel()).ToList();
            if (e.Argument is Deposit argDeposit)
            {
                // The flag is set before Deposit and Client so the Client setter's call to
                // RefreshDeposits returns early. Otherwise it would replace or clear the deposit
                // just assigned.
                DepositIsPreselected = true;
                Deposit = new DepositViewModel(argDeposit);
                Client = new ClientViewModel(argDeposit.Client);
            }
            else
            {
                // Selects the blank first entry. RefreshDeposits is also called directly, so the
                // list loads even if the setter saw no change.
                Client = Clients.FirstOrDefault();
                RefreshDeposits();
            }
        }

        private void RefreshDeposits()
        {
            // A deposit handed in at navigation is kept as is, and the list is not queried.
            if (DepositIsPreselected)
            {
                return;
            }

            // Loads the client's deposits whose linked account has a negative balance, joining
            // Accounts on the deposit's AccountId. With a null client, Client?.Id passes null as
            // the filter value.
            depositsList = Velvelio.App.Models.Deposit.Select("Deposits.*").Where("ClientId", Client?.Id).Join("Accounts", "Accounts.Id", "Deposits.AccountId").Where("Accounts.BalanceAmount", "<", 0).Get().Select(d => new DepositViewModel(d)).ToList();
            // Exactly one match is chosen automatically. Zero or several matches leave the deposit
            // unset, so the user must pick one.
            if (depositsList.Count == 1)
            {
                Deposit = DepositsList.First();
            }
            else
            {
                Deposit = null;
            }

            OnPropertyChanged(nameof(DepositsList));
        }
    }
}
