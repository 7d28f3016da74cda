/*
 * Presents one client deposit to the UI in the same way as the debt view model. FixUpAmount is
 * added to the model's available figure, and used amount, progress and availability derive from
 * that adjusted value. It also works out where the money went, a bank or a cash register, for
 * name, label, icon and account. Client, transaction and history views are built on first read and
 * cached, and the history lists every movement of the deposit's account with signs flipped.
 * Commands pass the Deposit model to the navigation service, and the action commands are enabled
 * only while IsAvailable is true.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Hub;
using Velvelio.App.ViewModels.NewSale;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Entities {
    public class DepositViewModel : EntityViewModel<Deposit>, ITransactionDocument {
        /// <summary>
        /// Built from the transaction id with a leading '#', so transaction 42 shows as '#42'.
        /// </summary>
        public string DisplayId { get => $"#{Model.TransactionId}"; }
        public DateTime CreatedAt { get => Model.CreatedAt; }
        public DateTime UpdatedAt { get => Model.UpdatedAt; }
        public DateTime TransactionDate { get => Model.Transaction.TransactionDate; }

        public decimal FixUpAmount { get; set; }

        public decimal AvailableAmount { get => Model.AvailableAmount + FixUpAmount; }
        public decimal InitialAmount { get => Model.InitialAmount; }
        /// <summary>
        /// Compares the stored model amounts, so FixUpAmount does not affect it.
        /// </summary>
        public bool AmountsAreDifferent { get => Model.AvailableAmount != Model.InitialAmount; }

        /// <summary>
        /// Example: InitialAmount 200, stored available 50 and FixUpAmount −10 give AvailableAmount
        /// 40 and UtilizedAmount 160.
        /// </summary>
        public decimal UtilizedAmount { get => InitialAmount - AvailableAmount; }

        public bool InitialAmountIsNegative { get => InitialAmount < 0; }
        public bool AvailableAmountIsNegative { get => AvailableAmount < 0; }


        public string Reference { get => Model.Reference; }

        public string Description { get => Model.Transaction.Description; }
        public string Notes { get => Model.Transaction.Notes; }
        public bool WasUpdated { get => Model.UpdatedAt != Model.CreatedAt; }

        private ClientViewModel client;
        public ClientViewModel Client { get => client ?? (client = new ClientViewModel(Model.Client, Model.ClientName)); }

        private TransactionViewModel transaction;
        public TransactionViewModel Transaction { get => transaction ?? (transaction = new TransactionViewModel(Model.Transaction)); }
        public TransactionTypeBadgeViewModel Badge { get => Transaction.Badge; }

        /// <summary>
        /// A bank name takes precedence over a cash register name; when neither is set, a dash is
        /// shown.
        /// </summary>
        public string DestinationName => Model.Bank?.Name ?? Model.CashRegister?.Name ?? "—";
        /// <summary>
        /// Checks only for a bank, so a deposit with neither a bank nor a cash register is still
        /// labelled as cash.
        /// </summary>
        public string DestinationLabel => Model.Bank is null ? "Caja" : "Banco";
        public IconChar DestinationIcon => Model.Bank is null ? IconChar.CashRegister : IconChar.BuildingColumns;
        /// <summary>
        /// The bank's account takes precedence over the cash register's cash account.
        /// </summary>
        public Account? DestinationAccount => Model.Bank?.Account ?? Model.CashRegister?.CashAccount ?? null;

        private IList<LogViewModel> logs;
        public IList<LogViewModel> Logs { get => logs ?? (logs = PrepareLogs()); }


        public string DocumentImage => "/Resources/ApprovedTransaction96.png";

        public string DocumentDisplayName => "Depósito de cliente " + DisplayId;

        public DateTime DocumentCreatedAt => this.CreatedAt;

        public IRelayCommand OpenDocumentCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<DepositDetailsViewModel>(Model);
            });

        public VoidTransactionCommand VoidTransactionCommand
            => new VoidTransactionCommand(Model.Transaction, () => IsAvailable);
        public IRelayCommand NewSaleCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<SaleEditViewModel>(Model);
            }, () => IsAvailable);

        public IRelayCommand DepositRefundCommand
            => new RelayCommand(() => {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<HubDepositRefundViewModel>(Model);
            }, () => IsAvailable);

        /// <summary>
        /// Gate for the void, new-sale and refund commands: they stay disabled once the adjusted
        /// available amount drops to zero or below.
        /// </summary>
        public bool IsAvailable => AvailableAmount > 0;

        public DepositViewModel(Deposit model) : base(model)
        {
            
        }

        public double Progress
        {
            // Fraction already used: with InitialAmount 200 and AvailableAmount 40 this is 1 − 0.2
            // = 0.8. A zero InitialAmount yields infinity or NaN from the double division.
            get => 1.0 - (double)AvailableAmount / (double)InitialAmount;
        }

        public ProgressBadgePalette ProgressPalette
        {
            get
            {
                // Deposits tied to a cash register use the cash palette, and all others use the
                // deposit palette.
                if (Model.CashRegisterId != null)
                    return ProgressBadgePalette.Cash;
                else return ProgressBadgePalette.Deposits;
            }
        }

        /// <summary>
        /// Reads every movement of the deposit's account with the Account and Transaction relations
        /// loaded, since LogViewModel dereferences the transaction for each row.
        /// </summary>
        private IList<LogViewModel> PrepareLogs()
        {
            // Uses the same query as the debt history, ordered by transaction date, then by id.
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
        /// One history row per movement; unlike the debt row, it keeps the whole movement and shows
        /// its amounts negated.
        /// </summary>
        public class LogViewModel
        {
            private readonly Movement? movement;

            #region PROPERTIES
            public string DisplayId { get; }
            public DateTime CreatedAt { get; }
            public decimal Amount { get; }
            public decimal AvailableAmount { get; }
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
                CreatedAt = movement.Transaction!.TransactionDate;
                // Both the amount and the final balance are negated, so a movement of −50 with
                // final balance −120 shows as 50, with 120 available.
                Amount = -movement.Amount;
                AvailableAmount = -movement.FinalBalanceAmount;
                Description = movement.Transaction!.Description;
                Badge = new TransactionTypeBadgeViewModel(movement.Transaction!.Type, isHidden: false);
                this.movement = movement;
                ViewCommand = new RelayCommand(View);
            }
            #endregion

            private void View()
            {
                if (movement == null) return;

                var navigationService = Ioc.Default.GetRequiredService<INavigationService>();
                // Sales open the sale detail screen with the transaction's Sale; every other type
                // opens the transaction detail screen.
                if (movement.Transaction!.Type == TransactionType.Sale)
                    navigationService.Navigate<Details.SaleDetailsViewModel>(movement.Transaction!.Sale!);
                else navigationService.Navigate<Details.TransactionDetailsViewModel>(movement.Transaction!);
            }
        }
    }
}
