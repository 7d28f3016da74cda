using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using System;
using System.Windows.Input;

namespace Velvelio.App.ViewModels.Details
{
    public class VoidTransactionCommand : ICommand, IRelayCommand
    {
        private Transaction transaction;

        /// <summary>
        /// Setting a different transaction raises CanExecuteChanged so bound controls re-query
        /// CanExecute. Assigning the same value again raises nothing.
        /// </summary>
        public Transaction Transaction
        {
            get => transaction;
            set
            {
                if (transaction != value)
                {
                    transaction = value;
                    NotifyCanExecuteChanged();
                }
            }
        }

        private readonly IDialogService dialogService;
        private readonly INavigationService navigationService;
        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public VoidTransactionCommand(Transaction transaction, IDialogService dialogService, INavigationService navigationService)
        {
            Transaction = transaction;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
        }

        /// <summary>
        /// This constructor leaves Transaction and canExecute null, so Execute does nothing until a
        /// transaction is assigned.
        /// </summary>
        public VoidTransactionCommand()
        {
            dialogService = Ioc.Default.GetRequiredService<IDialogService>();
            navigationService = Ioc.Default.GetRequiredService<INavigationService>();
        }

        /// <summary>
        /// With canExecute null, only Transaction.CanBeVoided decides whether the command can run.
        /// </summary>
        public VoidTransactionCommand(Transaction transaction, Func<bool> canExecute = null) : this(transaction, Ioc.Default.GetRequiredService<IDialogService>(), Ioc.Default.GetRequiredService<INavigationService>())
        {
            this.canExecute = canExecute;
        }

        public void Execute(object parameter)
        {
            // Sometimes we notify changes early with a null Transaction, so we need to guard against this
            var currentTransaction = Transaction;
            if (currentTransaction is null)
            {
                return;
            }

            // Also guard against this in case the command is not used as expected...
            if (!CanExecute(currentTransaction))
            {
                return;
            };

            // Pre-validate all transaction operations for cancellation
            if (!CancellationTransactionBuilder.PerformPreValidations(currentTransaction, out VelvelioException result))
            {
                // A failed pre-validation shows the error and stops before any confirmation or
                // reversing transaction.
                dialogService.ShowError(result.GetUserFriendlyMessage(), "No se puede anular la transacción");
                return;
            }

            // Gather transaction data to display asking for confirmation
            string confirmMessage = $"¿Está seguro que desea anular la transacción #{currentTransaction.Id}?";
            // Only sales list the procedure, stock and debt effects. Other types get the bare
            // question.
            if (currentTransaction.Type == TransactionType.Sale)
            {
                confirmMessage += "\n  ⁠— Se anulará el trámite asociado a esta transacción.";
                confirmMessage += "\n  ⁠— El stock de los productos de este trámite se revertirá.";
                if (currentTransaction.Debts.Count > 0)
                {
                    confirmMessage += "\n  ⁠— Se anularán las siguientes deudas originadas por esta transacción:";
                    foreach (var debt in currentTransaction.Debts)
                    {
                        Movement debtMovement = debt.Movement;
                        // The name comes from Client.Name, then ClientName, then the walk-in
                        // label.
                        string debtClientName = debt.Client is not null ? debt.Client.Name : (debt.ClientName ?? "Cliente de paso");
                        // Each debt reads as "Deuda #TransactionId/MovementNumber: name (amount)",
                        // with the amount in the current culture's currency format.
                        confirmMessage += $"\n      • Deuda #{debtMovement.TransactionId}/{debtMovement.MovementNumber}: {debtClientName} ({debt.InitialAmount:C})";
                    }
                }
            }

            // Ask user for confirmation
            if (dialogService.Ask(confirmMessage, "Anular la transacción"))
            {
                Transaction cancellationTransaction = new CancellationTransactionBuilder(BatchedMessenger.Default, currentTransaction).Create();
                BatchedMessenger.Default.Send(new NotificationMessage($"Se ha anulado la transacción #{currentTransaction.Id} por medio de una transacción inversa."));
                // The notice is sent before the flush so it goes out in the same batch as the
                // reversal.
                BatchedMessenger.Default.FlushMessages();
                // This opens the new reversing transaction, not the voided one.
                navigationService.Navigate<TransactionDetailsViewModel>(cancellationTransaction);
            }
        }

        /// <summary>
        /// The parameter is ignored. The check always reads the Transaction property, so the value
        /// Execute passes in has no effect.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // Sometimes we notify changes early with a null Transaction, so we need to guard against this
            if (Transaction is not null && Transaction.CanBeVoided)
            {
                // If there's defined any condition to check we verify it against it, else returns true
                return canExecute?.Invoke() ?? true;
            }
            return false;
        }

        private void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }
    }
}
