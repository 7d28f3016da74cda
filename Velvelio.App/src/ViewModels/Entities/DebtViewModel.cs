/*
 * Presents one client debt to the UI. It reads amounts, dates and text from the wrapped Debt
 * model. Callers can shift the unpaid figure through FixUpAmount, and paid amount, progress and
 * availability derive from that adjusted value. Client, transaction and history views are built on
 * first read and then cached. The history comes from every movement of the debt's account.
 * Commands get the navigation service from the IoC container and hand the Debt model to the target
 * screen, and the action commands are enabled only while IsAvailable is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Hub;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.ViewModels.NewSale;

namespace Velvelio.App.ViewModels.Entities {
    public class DebtViewModel : EntityViewModel<Debt>, ITransactionDocument {
        public string DisplayId { get => Model.Movement.DisplayId; }
        public DateTime CreatedAt { get => Model.CreatedAt; }
        public DateTime UpdatedAt { get => Model.UpdatedAt; }
        public DateTime TransactionDate { get => Model.Transaction.TransactionDate; }
        
        /// <summary>
        /// Added on top of the stored unpaid amount by UnpaidAmount, and through it by PaidAmount,
        /// Progress and IsAvailable; it starts at zero, so until it is set the model's figure shows
        /// unchanged.
        /// </summary>
        public decimal FixUpAmount { get; set; }

        public decimal UnpaidAmount { get => Model.UnpaidAmount + FixUpAmount; }
        public decimal InitialAmount { get => Model.InitialAmount; }
        /// <summary>
        /// Example: InitialAmount 100, stored unpaid 30 and FixUpAmount 10 give UnpaidAmount 40 and
        /// PaidAmount 60.
        /// </summary>
        public decimal PaidAmount { get => Model.InitialAmount - UnpaidAmount; }
        /// <summary>
        /// Compares the stored model amounts directly, so FixUpAmount has no effect on this flag.
        /// </summary>
        public bool AmountsAreDifferent { get => Model.UnpaidAmount != Model.InitialAmount; }

        public bool InitialAmountIsNegative { get => InitialAmount < 0; }
        public bool UnpaidAmountIsNegative { get => UnpaidAmount < 0; }


        public string Reference { get => Model.Reference; }

        public string Description { get => Model.Transaction.Description; }
        public string Notes { get => Model.Transaction.Notes; }
        public bool WasUpdated { get => Model.UpdatedAt != Model.CreatedAt; }

        private ClientViewModel client;
        public ClientViewModel Client { get => client ?? (client = new ClientViewModel(Model.Client, Model.ClientName)); }

        private TransactionViewModel transaction;
        public TransactionViewModel Transaction { get => transaction ?? (transaction = new TransactionViewModel(Model.Transaction)); }
        public TransactionTypeBadgeViewModel Badge { get => Transaction.Badge; }


        private IList<LogViewModel> logs;
        public IList<LogViewModel> Logs { get => logs ?? (logs = PrepareLogs()); }

        public string DocumentImage => "/Resources/Debt96.png";

        public string DocumentDisplayName => "Deuda de cliente " + DisplayId;

        public DateTime DocumentCreatedAt => this.CreatedAt;

        /// <summary>
        /// Each read builds a new command; running it opens the debt detail screen with the Debt
        /// model as argument.
        /// </summary>
        public IRelayCommand OpenDocumentCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<DebtDetailsViewModel>(Model);
            });

        public VoidTransactionCommand VoidTransactionCommand
            => new VoidTransactionCommand(Model.Transaction, () => IsAvailable);
        public IRelayCommand NewSaleCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<SaleEditViewModel>(Model);
            }, () => IsAvailable);

        public IRelayCommand CondonateDebtCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<HubDebtCondonationViewModel>(Model);
            }, () => IsAvailable);

        /// <summary>
        /// Gate for the void, new-sale and condonation commands: once the adjusted unpaid amount is
        /// zero or less, they cannot run.
        /// </summary>
        public bool IsAvailable => UnpaidAmount > 0;

        public DebtViewModel(Debt model) : base(model)
        {
            
        }

        public double Progress
        {
            // Fraction already paid: with InitialAmount 100 and UnpaidAmount 40 this is 1 − 0.4 =
            // 0.6. The division is done in double, so an InitialAmount of zero gives infinity or
            // NaN rather than an exception.
            get => 1.0 - (double)UnpaidAmount / (double)InitialAmount;
        }
        public ProgressBadgePalette ProgressPalette { get => ProgressBadgePalette.Debts; }

        /// <summary>
        /// Filters by the debt's account id and keeps only the Movements columns despite the join.
        /// It loads the Account and Transaction relations, because LogViewModel dereferences the
        /// transaction for each row.
        /// </summary>
        private IList<LogViewModel> PrepareLogs()
        {
            // Ordered by the transaction date, not the movement creation time, so the history
            // follows the dates the transactions carry; then by id, as the running balance is.
            return Movement.Where("AccountId", Model.AccountId)
                    .Select("Movements.*")
                    .WithScope(Movement.AccountBalanceScope)
                    .Join("Transactions", "Movements.TransactionId", "Transactions.Id")
                    .OrderBy("Transactions.TransactionDate", "Movements.Id")
                    .WithRelation("Account")
                    .WithRelation("Transaction")
                    .Get()
                    .Select(m => new LogViewModel(m))
                    .ToList();
        }

        /// <summary>
        /// One history row built from a single movement; it keeps the movement's transaction so its
        /// view command can open the matching detail screen.
        /// </summary>
        public class LogViewModel
        {
            private readonly Transaction? relatedTransaction;

            #region PROPERTIES
            public string DisplayId { get; }
            public DateTime CreatedAt { get; }
            public decimal Amount { get; }
            public decimal UnpaidAmount { get; }
            public string Description { get; }
            public TransactionTypeBadgeViewModel Badge { get; }
            #endregion

            #region COMMANDS
            public IRelayCommand ViewCommand { get; }
            #endregion

            #region CONSTRUCTOR
            public LogViewModel(Movement movement)
            {
                DisplayId = movement.DisplayId;
                // The row date is the transaction's date, not a creation timestamp, matching the
                // ordering used by PrepareLogs.
                CreatedAt = movement.Transaction!.TransactionDate;
                Amount = movement.Amount;
                // The row's unpaid figure is the movement's final balance, taken as is, with no
                // sign change.
                UnpaidAmount = movement.FinalBalanceAmount;
                Description = movement.Transaction!.Description;
                Badge = new TransactionTypeBadgeViewModel(movement.Transaction!.Type, isHidden: false);
                ViewCommand = new RelayCommand(View);
                this.relatedTransaction = movement.Transaction;
            }
            #endregion

            private void View()
            {
                if (relatedTransaction == null) return;
                var navigationService = Ioc.Default.GetRequiredService<INavigationService>();

                // Sales open the sale detail screen with the transaction's Sale; every other type
                // opens the generic transaction detail screen.
                if (relatedTransaction.Type == TransactionType.Sale)
                    navigationService.Navigate<Details.SaleDetailsViewModel>(relatedTransaction.Sale!);
                else navigationService.Navigate<Details.TransactionDetailsViewModel>(relatedTransaction);
            }
        }

    }
}
