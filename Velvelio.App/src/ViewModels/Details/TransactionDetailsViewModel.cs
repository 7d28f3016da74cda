using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FontAwesome.Sharp;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using SqlKata;

namespace Velvelio.App.ViewModels.Details
{
    /// <summary>
    /// View-model for the Transaction details page.
    /// </summary>
    public class TransactionDetailsViewModel : ObservableRecipient, INavigationPage, IRecipient<EntityChangedMessage<Transaction>>
    {
        private Transaction voidedByTransaction = null;
        private Form editForm = null;

        private readonly INavigationService navigationService;

        /// <summary>
        /// The main TransactionViewModel shown in the details
        /// </summary>
        public TransactionViewModel ViewModel { get; set; }

        /// <summary>
        /// The timestamp (in local time) indicating when the transaction was made
        /// </summary>
        public DateTime CreatedAt => ViewModel.CreatedAt;

        /// <summary>
        /// The date of the transaction, as a system event.
        /// </summary>
        public DateTime TransactionDate => ViewModel.TransactionDate;

        /// <summary>
        /// The transaction description
        /// </summary>
        public string Description => ViewModel.Description;

        /// <summary>
        /// If true, the transaction is hidden from employees and is visible only to admins
        /// </summary>
        public bool IsHidden => ViewModel.IsHidden;

        /// <summary>
        /// The negation of <see cref="IsHidden"/>
        /// </summary>
        public bool IsVisible => !IsHidden;

        /// <summary>
        /// The transaction this one is voided by. If null, <see cref="TransactionIsVoid"/> will be false
        /// </summary>
        public Transaction VoidedByTransaction
        {
            get { return voidedByTransaction; }
            set
            {
                if (SetProperty(ref voidedByTransaction, value))
                {
                    OnPropertyChanged(nameof(TransactionIsVoid));
                    VoidTransactionCommand.NotifyCanExecuteChanged();
                    OpenVoidTransactionCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// True if this transaction was voided by another transaction, thus is not active
        /// </summary>
        public bool TransactionIsVoid => ViewModel.Model.VoidedByTransactionId != null;

        /// <summary>
        /// The cancelled transaction by this instance. If null, the transaction is not a void
        /// </summary>
        public Transaction CancelsTransaction { get; private set; } = null;

        /// <summary>
        /// The user who recorded this transaction
        /// </summary>
        public UserViewModel User { get; set; }

        /// <summary>
        /// The workstation where this transaction was recorded
        /// </summary>
        public string Workstation => ViewModel.Workstation;

        /// <summary>
        /// The amount ARS of the transaction, negative for a cancellation
        /// </summary>
        public decimal Amount => TransactionIsCancellation ? -ViewModel.Model.Amount : ViewModel.Model.Amount;

        /// <summary>
        /// True if this transaction cancels another one and thus its amount becomes a credit
        /// </summary>
        public bool TransactionIsCancellation => CancelsTransaction != null;

        /// <summary>
        /// Just the registered movements of the transaction that are visible
        /// </summary>
        public IEnumerable<MovementViewModel> VisibleMovements => Movements.Where(m => m.PermissionLevel != AccountPermissionLevel.Locked);

        /// <summary>
        /// Just the registered movements of the transaction that are hidden
        /// </summary>
        public IEnumerable<MovementViewModel> HiddenMovements => Movements.Where(m => m.PermissionLevel == AccountPermissionLevel.Locked);

        /// <summary>
        /// Used by view to determine if we'll show the visible movement header
        /// </summary>
        public bool AnyVisibleMovement => VisibleMovements.Any();

        /// <summary>
        /// Used by view to determine if we'll show the hidden movement header
        /// </summary>
        public bool AnyHiddenMovement => HiddenMovements.Any();

        /// <summary>
        /// Transaction type and visibility badge
        /// </summary>
        public TransactionTypeBadgeViewModel Badge => new TransactionTypeBadgeViewModel(ViewModel.Type, IsHidden);

        /// <summary>
        /// The transaction type
        /// </summary>
        public TransactionType TransactionType => ViewModel.Model.Type;

        /// <summary>
        /// Icon for the transaction details page
        /// </summary>
        public IconChar Icon => IconChar.ExchangeAlt;

        /// <inheritdoc />
        public string Title => "Transacción #" + ViewModel.Id.ToString();

        /// <summary>
        /// Command used to navigate to an account's details page (typically, this is an account element in the transaction's movements)
        /// </summary>
        public IRelayCommand<AccountViewModel> OpenAccountDetailsCommand { get; }

        /// <summary>
        /// If not null, the edit form for this transaction should be rendered instead of the details
        /// </summary>
        public Form EditForm
        {
            get { return editForm; }
            set { SetProperty(ref editForm, value); }
        }

        /// <summary>
        /// Command used to void the transaction
        /// </summary>
        public VoidTransactionCommand VoidTransactionCommand { get; private set; }

        /// <summary>
        /// Navigates to a new editor forked from this transaction
        /// </summary>
        public IRelayCommand CloneTransactionCommand { get; }

        /// <summary>
        /// Command used to navigate to the voiding transaction
        /// </summary>
        public IRelayCommand OpenVoidTransactionCommand { get; }

        /// <summary>
        /// Command used to navigate to the cancelled transaction
        /// </summary>
        public IRelayCommand OpenCancelledTransactionCommand { get; }

        /// <summary>
        /// Command used to show the description edit form
        /// </summary>
        public IRelayCommand QuickEditCommand { get; }
        
        /// <summary>
        /// The transaction movements
        /// </summary>
        public IEnumerable<MovementViewModel> Movements { get; set; } = Enumerable.Empty<MovementViewModel>();

        /// <summary>
        /// All the documents that were referenced in this transaction. This ranges from a each payment reference number to a sale.
        /// </summary>
        public IEnumerable<ITransactionDocument> LinkedDocuments { get; private set; } = Enumerable.Empty<ITransactionDocument>();

        /// <summary>
        /// Commands are built once here; their can-execute checks read state that only exists after
        /// OnNavigatedTo, so nothing may run before navigation.
        /// </summary>
        public TransactionDetailsViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            OpenAccountDetailsCommand = new RelayCommand<AccountViewModel>(OpenAccountDetails);
            // Only transactions of type Other can be cloned into a new editor; every other type
            // returns false here.
            CloneTransactionCommand = new RelayCommand(CloneTransaction, () => CanCloneTransaction);
            OpenVoidTransactionCommand = new RelayCommand(OpenVoidTransaction, () => VoidedByTransaction != null);
            OpenCancelledTransactionCommand = new RelayCommand(OpenCancelledTransaction, () => CancelsTransaction != null);
            QuickEditCommand = new RelayCommand(ShowDescriptionEditForm);
            VoidTransactionCommand = new VoidTransactionCommand();
        }

        /// <summary>
        /// A fresh form is created each time, so edits start from the notes currently stored on the
        /// model.
        /// </summary>
        private void ShowDescriptionEditForm()
        {
            EditForm = new Form(ViewModel.Model);
            EditForm.Closed += Form_Closed;
        }

        /// <summary>
        /// Clearing EditForm switches the view back to the details; a property change is raised
        /// only on save so bindings reread the saved notes.
        /// </summary>
        private void Form_Closed(object sender, Form.ClosedEventArgs e)
        {
            EditForm = null;
            if (e.WasSaved)
                OnPropertyChanged(nameof(ViewModel));
        }

        private void OpenVoidTransaction()
        {
            navigationService.Navigate<TransactionDetailsViewModel>(VoidedByTransaction);
        }

        private void OpenCancelledTransaction()
        {
            navigationService.Navigate<TransactionDetailsViewModel>(CancelsTransaction);
        }

        private void CloneTransaction()
        {
            navigationService.Navigate<HubTransactionEditViewModel>(ViewModel.Model);
        }

        public bool CanCloneTransaction
        {
            get { return ViewModel.Model.Type == TransactionType.Other; }
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            Transaction transaction;
            // Accepts either a Movement, using its parent transaction, or a Transaction; any other
            // argument, including null, throws before any state is set.
            var rawTarget = (e.Argument as Movement)?.Transaction ?? e.Argument as Transaction ?? throw new ArgumentException("Argument must be a Transaction or Movement");
            transaction = rawTarget;
            ViewModel = new TransactionViewModel(transaction);
            User = new UserViewModel(ViewModel.User);

            // The void command must get its transaction before VoidedByTransaction is assigned,
            // because that setter refreshes the command's can-execute state.
            VoidTransactionCommand.Transaction = transaction;
            VoidedByTransaction = ViewModel.VoidedByTransaction;
            CancelsTransaction = ViewModel.CancelsTransaction;

            // Materialised with ToList so the visible and hidden filters, and their Any checks, do
            // not rebuild movement view-models on every evaluation.
            Movements = ViewModel.Model.MovementsWithBalance
                .Select(m => new MovementViewModel(m))
                .ToList();

            var linkedDocuments = new List<ITransactionDocument>();
            // Types not listed here have no linked documents, leaving the list empty.
            switch (transaction.Type)
            {
                case TransactionType.Sale:
                    // A sale transaction may have no sale record; then nothing is linked.
                    if (transaction.Sale != null)
                    {
                        var sale = new SaleViewModel(transaction.Sale);
                        linkedDocuments.Add(sale);
                        // The sale comes first, followed by its debt lines, debt payments and
                        // deposit payments in that order.
                        linkedDocuments.AddRange(sale.LinkedDebtLines);
                        linkedDocuments.AddRange(sale.LinkedDebtPayments);
                        linkedDocuments.AddRange(sale.LinkedDepositPayments);
                    }
                    break;
                case TransactionType.Deposit:
                    if (transaction.Deposit != null)
                    {
                        var deposit = new DepositViewModel(transaction.Deposit);
                        linkedDocuments.Add(deposit);
                    }
                    break;
                case TransactionType.DepositRefund:
                    // Refunds have no direct deposit link, so deposits are looked up by the client
                    // deposit accounts touched by this transaction's movements.
                    linkedDocuments.AddRange(
                        Deposit.NewQuery()
                        .WhereIn(nameof(Deposit.AccountId), transaction.Movements.Select(m => m.Account).Where(a => a.Type == AccountType.ClientDepositAccount).Select(a => a.Id)).Get()
                        .Select(d => new DepositViewModel(d)));
                    break;
                case TransactionType.Debt:
                    // Debts are looked up the same way, through the client debt accounts among the
                    // movements.
                    linkedDocuments.AddRange(
                        Debt.NewQuery()
                        .WhereIn(nameof(Debt.AccountId), transaction.Movements.Select(m => m.Account).Where(a => a.Type == AccountType.ClientDebtAccount).Select(a => a.Id)).Get()
                        .Select(d => new DebtViewModel(d)));
                    break;
            }
            // Distinct drops repeated documents by their own equality, keeping the first
            // occurrence and so the order above.
            LinkedDocuments = linkedDocuments.Distinct().ToList();
        }

        private void OpenAccountDetails(AccountViewModel vm)
        {
            // Rows without an account pass null; navigation is skipped for them.
            if (vm == null)
                return;
            navigationService.Navigate<Masters.AccountTransactionsMasterViewModel>(vm.Model);
        }

        /// <summary>
        /// An update to this transaction rebuilds its view-model; an update to a transaction voided
        /// by this one marks this one as the cancellation of it.
        /// </summary>
        public void Receive(EntityChangedMessage<Transaction> message)
        {
            // Matched by reference to the loaded model, so a separately loaded copy of the same
            // row is not treated as this transaction.
            if (message.ChangeType == EntityChangeType.Updated && message.Entity == ViewModel.Model)
            {
                ViewModel = new TransactionViewModel(message.Entity);
                // An empty name tells the bindings that every property built on ViewModel changed.
                OnPropertyChanged(string.Empty);
                VoidedByTransaction = message.Entity.VoidedByTransaction;
            }
            else if (message.ChangeType == EntityChangeType.Updated && message.Entity.VoidedByTransactionId == ViewModel.Id)
            {
                CancelsTransaction = message.Entity;
                OnPropertyChanged(nameof(CancelsTransaction));
                OnPropertyChanged(nameof(TransactionIsCancellation));
                OnPropertyChanged(nameof(Amount));
                OpenCancelledTransactionCommand.NotifyCanExecuteChanged();
            }
        }




        /// <summary>
        /// The data bound to the transaction edit form in the transaction details page.
        /// </summary>
        public class Form : ObservableValidator
        {
            /// <summary>
            /// Occurs when the form is either saved or canceled
            /// </summary>
            public event EventHandler<ClosedEventArgs> Closed;

            /// <summary>
            /// Command executed to save the transaction
            /// </summary>
            public IRelayCommand SaveCommand { get; }

            /// <summary>
            /// Command used to cancel the form
            /// </summary>
            public IRelayCommand CancelCommand { get; }

            private string notes;
            private readonly Transaction transaction;

            /// <summary>
            /// A note attached to the transaction
            /// </summary>
            [Display(Name = "Notas")]
            [MaxLength(255)]
            public string Notes
            {
                get { return notes; }
                // Passing true validates on every change, so the MaxLength limit of 255 is
                // reported while typing.
                set { SetProperty(ref notes, value, true); }
            }

            /// <summary>
            /// The transaction description
            /// </summary>
            public string Description => transaction.Description;

            /// <summary>
            /// Creates a new instance
            /// </summary>
            public Form(Transaction transaction)
            {
                this.transaction = transaction;
                this.notes = transaction.Notes;
                SaveCommand = new RelayCommand(Save);
                CancelCommand = new RelayCommand(Cancel);
            }

            private void Save()
            {
                if (HasErrors)
                    return;
                // Blank or whitespace-only notes are stored as null rather than as empty text.
                transaction.Notes = StringUtils.TrimToNull(this.Notes);
                transaction.Save();
                // Closed is raised only after Save returns; if saving throws, the form stays open.
                Closed?.Invoke(this, new ClosedEventArgs(wasSaved: true));
            }

            private void Cancel()
            {
                Closed?.Invoke(this, new ClosedEventArgs(false));
            }

            /// <summary>
            /// Event data for the <see cref="Closed"/> event
            /// </summary>
            public class ClosedEventArgs : EventArgs
            {
                /// <summary>
                /// True if, and only if, some properties where saved to the database
                /// </summary>
                public bool WasSaved { get; set; }

                /// <summary>
                /// Creates a new instance with the given value
                /// </summary>
                public ClosedEventArgs(bool wasSaved)
                {
                    WasSaved = wasSaved;
                }
            }
        }
    }
}
