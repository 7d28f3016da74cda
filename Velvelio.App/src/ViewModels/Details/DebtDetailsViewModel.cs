/*
 * Details page for a single debt. Unlike the generic details pages, it builds its own
 * DebtViewModel and listens for transaction changes. Navigation hands in a Debt, which is
 * refreshed and wrapped. SetDebt is the one place that rebuilds the wrapper and rewires the
 * commands that depend on it. An inline quick-edit form changes the reference, a free-text client
 * name and the transaction notes, then saves the debt and its transaction and broadcasts change
 * messages.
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
    public class DebtDetailsViewModel : ObservableRecipient, INavigationPage,
        IRecipient<EntityChangedMessage<Transaction>>
    {
        public string Title => "Deuda de " + ViewModel.Client.NameWithoutParens + " (" + ViewModel.DisplayId + ")";

        public IconChar Icon => IconChar.WeightHanging;

        public DebtViewModel ViewModel { get; protected set; } = null!;

        public VoidTransactionCommand VoidTransactionCommand => ViewModel.VoidTransactionCommand;

        public IRelayCommand QuickEditCommand { get; }

        public QuickEditForm? EditForm { get; private set; }

        public IRelayCommand NewSaleCommand => ViewModel.NewSaleCommand;

        public bool IsAvailable => ViewModel.IsAvailable;

        public DebtDetailsViewModel()
        {
            QuickEditCommand = new RelayCommand(QuickEdit);
        }

        /// <summary>
        /// Each call replaces the wrapper. The void command must therefore be pointed at the new
        /// model's transaction, and every binding that reads through ViewModel must be re-raised.
        /// Otherwise the UI would keep showing the previous instance.
        /// </summary>
        private void SetDebt(Debt debt)
        {
            ViewModel = new DebtViewModel(debt);
            VoidTransactionCommand.Transaction = ViewModel.Model.Transaction;
            OnPropertyChanged(nameof(ViewModel));
            NewSaleCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(IsAvailable));
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            if (e.Argument is Debt debt)
            {
                // The argument is refreshed before wrapping, so the page shows stored values
                // rather than whatever the caller held.
                debt.Refresh();
                SetDebt(debt);
            }
            else
            {
                throw new ArgumentException("Argument must be a Debt", nameof(e));
            }
        }

        private void QuickEdit()
        {
            // Each call builds a fresh form seeded from the current debt values. The page
            // subscribes to its Closed event to learn when the edit ends.
            EditForm = new QuickEditForm(ViewModel);
            EditForm.Closed += EditForm_Closed;
            OnPropertyChanged(nameof(EditForm));
        }

        private void EditForm_Closed(object? sender, FormClosedEventArgs e)
        {
            // EditForm is cleared whether the form was saved or cancelled. Title and ViewModel are
            // re-raised only on save, because only then did the model change.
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
            // Filters by account. When delivered, a transaction with any movement on this debt's
            // account forces a reload and a rebuild through SetDebt. That includes the transaction
            // this page's own form just saved.
            if (message.Entity.Movements.Any(m => m.AccountId == ViewModel.Model.AccountId))
            {
                ViewModel.Model.Refresh(true);
                SetDebt(ViewModel.Model);
            }
        }

        /// <summary>
        /// Holds edited copies of three fields. Nothing reaches the model until Save passes
        /// validation, so Cancel only has to signal closing.
        /// </summary>
        public class QuickEditForm : ObservableValidator
        {
            public DebtViewModel Debt { get; private set; }

            public IRelayCommand SaveCommand { get; }

            public IRelayCommand CancelCommand { get; }

            public event EventHandler<FormClosedEventArgs>? Closed;

            public QuickEditForm(DebtViewModel debt)
            {
                Debt = debt;
                this.Reference = Debt.Reference ?? "";
                this.clientName = Debt.Model.ClientName ?? "";
                this.Notes = Debt.Transaction.Notes ?? "";
                SaveCommand = new RelayCommand(Save);
                CancelCommand = new RelayCommand(Cancel);
            }

            private void Cancel()
            {
                Closed?.Invoke(this, new FormClosedEventArgs(false));
            }

            private void Save()
            {
                // Any data-annotation error returns early and leaves the form open with nothing
                // written.
                ValidateAllProperties();
                if (HasErrors)
                {
                    return;
                }
                var debt = Debt.Model;
                debt.Reference = Reference.TrimToNull();
                // The typed client name is kept only when no client record is linked. Otherwise
                // the stored name is set to null.
                debt.ClientName = ClientNameIsVisible ? ClientName.TrimToNull() : null;
                debt.Save();

                debt.Transaction.Notes = Notes.TrimToNull();

                // The description is recomputed from the already-edited debt, then saved together
                // with the new notes in one transaction write.
                debt.Transaction.Description = DebtBuilder.GetDescription(debt);

                debt.Transaction.Save();

                // Messages go out after both saves, so receivers that reload see the stored data.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Debt>(EntityChangeType.Updated, debt));
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Transaction>(EntityChangeType.Updated, debt.Transaction));
                WeakReferenceMessenger.Default.Send(new NotificationMessage("Cambios guardados"));
                // Closed fires last, with true, so the owning page re-raises Title and ViewModel.
                Closed?.Invoke(this, new FormClosedEventArgs(true));
            }

            /// <summary>
            /// This check decides both whether the name field applies and whether Save keeps its
            /// value.
            /// </summary>
            public bool ClientNameIsVisible => Debt.Model.Client == null;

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
                // Every assigned reference is upper-cased, so "abc123" is held as "ABC123".
                set => SetProperty(ref reference, value.ToUpper());
            }

            [Display(Name = "Notas")]
            public string Notes
            {
                get => notes;
                set => SetProperty(ref notes, value);
            }

            private string reference = "";
            private string? clientName = "";
            private string notes = "";
        }
    } 
}
