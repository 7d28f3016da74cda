/*
 * Wraps one movement for listings. It adds the current user's permission level on its account,
 * visibility, signed and split amounts, void and cancellation tooltips, and a summary of the other
 * accounts in the same transaction. Visibility is decided once in the constructor, while the
 * permission level is asked of the current user on every read. The account and transaction view
 * models are built lazily, but two constructors take the transaction up front, and one of them
 * reuses a given TransactionViewModel instance.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Details;
using System;
using System.Linq;

namespace Velvelio.App.ViewModels.Entities {
    public class MovementViewModel : EntityViewModel<Movement> {
        private AccountViewModel account;
        public bool IsHidden { get; }
        /// <summary>
        /// Queried from the current user on each read. Any level other than Default hides the
        /// balance, and Locked also marks the row as locked.
        /// </summary>
        public AccountPermissionLevel PermissionLevel
            => Auth.User().GetPermissionLevel(Account.Model.Id);
        public bool IsLocked
            => PermissionLevel == AccountPermissionLevel.Locked;
        public bool IsBalanceHidden
            => PermissionLevel != AccountPermissionLevel.Default;

        public string DisplayId { get => Model.DisplayId; }

        /// <summary>
        /// Taken from the transaction's creation time, not the movement's.
        /// </summary>
        public DateTime CreatedAt { get => Model.Transaction.CreatedAt; }
        public DateTime TransactionDate { get => Model.Transaction.TransactionDate; }

        public AccountViewModel Account
        {
            get => account ?? (account = new AccountViewModel(Model.Account));
        }

        private TransactionViewModel transaction;
        public TransactionViewModel Transaction
        {
            get => transaction ?? (transaction = new TransactionViewModel(Model.Transaction));
        }
        
        /// <summary>
        /// Not computed here; the caller sets it.
        /// </summary>
        public decimal Balance { get; set; }

        public string Description { get => Model.Transaction.Description; }
        public UserViewModel User { get => Transaction.User; }

        public TransactionTypeBadgeViewModel Badge => Transaction.Badge;
        public string Workstation => Transaction.Workstation;
        public decimal Amount { get => Model.Amount; }
        public decimal NegativeAmount { get => -Model.Amount; }

        public bool TransactionIsVoid => Transaction.Model.VoidedByTransactionId != null;
        public bool TransactionIsCancellation => Transaction.CancelsTransaction != null;
        public string VoidedByTransactionTooltip => TransactionIsVoid ?
            $"Movimiento anulado por medio de la transacción #{Model.Transaction.VoidedByTransactionId}" : "";
        public string CancellationTransactionTooltip => TransactionIsCancellation ?
            $"Transacción de anulación. Anula a la transacción #{Model.Transaction.CancelsTransaction?.Id}." : "";

        public bool AmountIsNegative { get => Amount < 0; }
        public bool AmountIsPositive { get => Amount >= 0; }
        public decimal InitialBalanceAmount { get => Model.InitialBalanceAmount; }
        public bool InitialBalanceAmountIsNegative { get => InitialBalanceAmount < 0; }
        public decimal FinalBalanceAmount { get => Model.FinalBalanceAmount; }
        public bool FinalBalanceAmountIsNegative { get => FinalBalanceAmount < 0; }
        /// <summary>
        /// Splits the signed amount: 50 gives debit 50 and credit 0, −30 gives debit 0 and credit
        /// 30, and zero gives 0 for both.
        /// </summary>
        public decimal DebitAmount { get => (Amount > 0) ? Amount : 0; }
        public decimal CreditAmount { get => (Amount < 0) ? -Amount : 0; }
        public bool IsHighlighted { get; set; }

        public string DisplayDescription => Description ?? $"Movimiento ({Account.Name})";

        private string[]? otherAccountsList = null;
        /// <summary>
        /// Lists the transaction's movements on every other account, each as icon token, name and
        /// currency amount, with '+' only before positive amounts. The array is computed once and
        /// cached, so later changes to the movements do not show.
        /// </summary>
        private string[] GetOtherAccountsList() =>
            otherAccountsList ?? (otherAccountsList = Model.Transaction.Movements
                    .Where(m => m.Account.Id != Model.Account.Id)
                    .Select(m => {
                        var icon = AccountViewModel.GetIcon(m.Account.Type);
                        var t = (m.Amount > 0) ? "+" : "";
                        return $":{icon}:  {m.Account.Name} ({t}{m.Amount:C})";
                    })
                    .ToArray());
        public string OtherAccountsListFull => string.Join(",  ", GetOtherAccountsList());
        public string OtherAccountsList
        {
            get {
                var split = GetOtherAccountsList();
                int take = 3;
                // More than three entries are cut to the first three plus a count: five entries
                // show three, then ' y 2 más…'.
                if (split.Length <= take) return string.Join(",  ", split);
                else return 
                    string.Join(",  ", split.Take(3))
                    + " y " + (split.Length - take) + " más…";
            }
        }

        #region CONSTRUCTORS

        public MovementViewModel(Movement model) : base(model)
        {
            // Fixed at construction from the current user's visibility check on this movement.
            IsHidden = !Auth.User().CanSeeMovement(Model) ;
        }

        public MovementViewModel(Movement model, Transaction transaction) : base(model)
        {
            IsHidden = !Auth.User().CanSeeMovement(Model);
            this.transaction = new TransactionViewModel(transaction);
        }

        public MovementViewModel(Movement model, TransactionViewModel transaction) : base(model)
        {
            IsHidden = !Auth.User().CanSeeMovement(Model);
            this.transaction = transaction;
        }

        #endregion
    }
}
