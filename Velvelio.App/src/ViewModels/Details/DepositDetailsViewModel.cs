/*
 * Details page for a single deposit. It builds its own DepositViewModel instead of using the
 * generic details base, and reacts to transaction changes. Navigation passes in a Deposit, which
 * is refreshed and then wrapped. SetDeposit rebuilds the wrapper and refreshes the void, refund
 * and new-sale commands that read from it. A nested quick-edit form edits the reference, a
 * free-text client name and the notes, then writes the deposit and its transaction and broadcasts
 * change messages.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Resources;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Velvelio.App.ViewModels.Details
{
    public class DepositDetailsViewModel : ObservableRecipient, INavigationPage,
        IRecipient<EntityChangedMessage<Transaction>>
    {
        public string Title => "Depósito de " + ViewModel.Client.NameWithoutParens + " (" + ViewModel.DisplayId + ")";

        public IconChar Icon => IconChar.MoneyCheckAlt;

        public DepositViewModel ViewModel { get; protected set; } = null!;

        public VoidTransactionCommand VoidTransactionCommand => ViewModel.VoidTransactionCommand;

        public IRelayCommand QuickEditCommand { get; }

        public IRelayCommand DepositRefundCommand => ViewModel.DepositRefundCommand;

        public IRelayCommand NewSaleCommand => ViewModel.NewSaleCommand;

        public QuickEditForm? EditForm { get; private set; }

        public bool IsAvailable => ViewModel.IsAvailable;

        public DepositDetailsViewModel()
        {
            QuickEditCommand = new RelayCommand(QuickEdit);
        }

        private void SetDeposit(Deposit deposit)
        {
            // Each call creates a new wrapper. The void command is re-pointed at the new
            // transaction, and the refund and new-sale commands re-evaluate CanExecute against the
            // new state. ViewModel and IsAvailable are re-raised so bindings stop reading the old
            // instance.
            ViewModel = new DepositViewModel(deposit);
            VoidTransactionCommand.Transaction = ViewModel.Model.Transaction;
            OnPropertyChanged(nameof(ViewModel));
            DepositRefundCommand.NotifyCanExecuteChanged();
            NewSaleCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(IsAvailable));
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            if (e.Argument is Deposit deposit)
            {
                // The deposit is reloaded before wrapping, so the page shows stored values rather
                // than what the caller passed.
                deposit.Refresh();
                SetDeposit(deposit);
            }
            else
            {
                throw new ArgumentException("Argument must be a Deposit", nameof(e));
            }
        }

        private void QuickEdit()
        {
            // A new form is created on each call, seeded from the current deposit. Its Closed
            // event tells this page when editing ends.
            EditForm = new QuickEditForm(ViewModel);
            EditForm.Closed += EditForm_Closed;
            OnPropertyChanged(nameof(EditForm));
        }

        private void EditForm_Closed(object? sender, FormClosedEventArgs e)
        {
            // The form is dropped on both save and cancel. Title and ViewModel are re-raised only
            // after a save, since cancelling changes nothing.
            EditForm = null;
            OnPropertyChanged(nameof(EditForm));
            if (e.IsSaved)
            {
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public void Receive(EntityChangedMessage<Transaction> message)
        {
            // Only transactions with a movement on this deposit's account trigger a reload. The
            // Transaction message sent by this page's own Save qualifies, so a saved edit also
            // comes back here and rebuilds the wrapper.
            if (message.Entity.Movements.Any(m => m.AccountId == ViewModel.Model.AccountId))
            {
                ViewModel.Model.Refresh(true);
                SetDeposit(ViewModel.Model);
            }
        }

        /// <summary>
        /// Edits copies of the reference, client name and notes. The deposit model stays untouched
        /// until Save passes validation, so Cancel needs no rollback.
        /// </summary>
        public class QuickEditForm : ObservableValidator
        {
            public DepositViewModel Deposit { get; private set; }

            public IRelayCommand SaveCommand { get; }

            public IRelayCommand CancelCommand { get; }

            public event EventHandler<FormClosedEventArgs>? Closed;

            private string reference = "";
            private string? clientName = "";
            private string? notes = "";

            public QuickEditForm(DepositViewModel deposit)
            {
                Deposit = deposit;
                // Reference is set through its setter, so the initial value is upper-cased.
                // clientName is written straight to its field.
                this.Reference = Deposit.Reference ?? "";
                this.clientName = Deposit.Model.ClientName ?? "";
                this.Notes = Deposit.Notes ?? "";
                SaveCommand = new RelayCommand(Save);
                CancelCommand = new RelayCommand(Cancel);
            }

            private void Cancel()
            {
                Closed?.Invoke(this, new FormClosedEventArgs(false));
            }

            private void Save()
            {
                // Data-annotation validation runs first. Any error returns early with nothing
                // saved and the form still open.
                ValidateAllProperties();
                if (HasErrors)
                {
                    return;
                }
                var deposit = Deposit.Model;
                deposit.Reference = Reference.TrimToNull();
                // A free-text client name is stored only when the deposit has no linked client.
                // With a linked client it is set to null.
                deposit.ClientName = ClientNameIsVisible ? ClientName.TrimToNull() : null;
                deposit.Save();

                deposit.Transaction.Notes = Notes.TrimToNull();

                // The description is rebuilt from the edited deposit and written with the notes in
                // the single transaction save.
                deposit.Transaction.Description = DepositBuilder.GetDescription(deposit);

                deposit.Transaction.Save();

                // Both rows are saved before any message is sent, so listeners that reload read
                // the updated data.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Deposit>(EntityChangeType.Updated, deposit));
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Transaction>(EntityChangeType.Updated, deposit.Transaction));
                WeakReferenceMessenger.Default.Send(new NotificationMessage("Cambios guardados"));
                // Signals a saved close, which makes the owning page refresh Title and ViewModel.
                Closed?.Invoke(this, new FormClosedEventArgs(true));
            }

            /// <summary>
            /// Also decides, in Save, whether the typed client name is kept.
            /// </summary>
            public bool ClientNameIsVisible => Deposit.Model.Client == null;

            [Display(Name = "Nombre de Cliente")]
            public string? ClientName
            {
                get => clientName;
                set => SetProperty(ref clientName, value);
            }

            [Display(Name = "Dominio")]
            public string Reference
            {
                get => reference;
                // Values are upper-cased on assignment, for example "ab12cd" becomes "AB12CD".
                set => SetProperty(ref reference, value.ToUpper());
            }

            [Display(Name = "Notas")]
            public string? Notes
            {
                get => notes;
                set => SetProperty(ref notes, value);
            }
        }
    } 
}
