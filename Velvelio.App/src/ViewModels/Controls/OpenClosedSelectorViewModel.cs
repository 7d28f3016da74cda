/*
 * Holds an open/closed toggle and turns it into balance filters for deposit and debt queries.
 * IsOpen and IsClosed share one field, so setting either raises change notices for both. Each
 * scope method joins Accounts into the caller's query and adds one balance condition.
 */
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;
using System.Linq;

namespace Velvelio.App.ViewModels.Controls
{
    /// <summary>
    /// Binded to the query standard view to allow the user to choose if either all accounts or just closed/open ones must be shown.
    /// </summary>
    public class OpenClosedSelectorViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private bool isOpen = true;
        public string OpenLabel { get; set; } = "Abiertos";
        public string ClosedLabel { get; set; } = "Cerrados";

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
                // IsClosed has no field of its own, so its binding only updates through this
                // notice.
                OnPropertyChanged(nameof(IsClosed));
            }
        }

        public bool IsClosed
        {
            get { return !IsOpen; }
            set { IsOpen = !value; }
        }

        /// <summary>
        /// A deposit counts as open while its account balance is negative; a balance of 0 or more
        /// counts as closed.
        /// </summary>
        internal void AddScopeForDeposits(global::Velvelio.Database.Eloquent.ModelQuery<Deposit> query)
        {
            query.Join("Accounts", "Accounts.Id", "Deposits.AccountId");
            if (IsOpen)
                query.Where("Accounts.BalanceAmount", "<", 0);
            else
                query.Where("Accounts.BalanceAmount", ">=", 0);
        }

        /// <summary>
        /// A debt counts as open while its balance is positive, so a balance of exactly 0 counts as
        /// closed.
        /// </summary>
        internal void AddScopeForDebts(ModelQuery<Debt> query)
        {
            query.Join("Accounts", "Accounts.Id", "Debts.AccountId");
            if (IsOpen)
                query.Where("Accounts.BalanceAmount", ">", 0);
            else
                query.Where("Accounts.BalanceAmount", "<=", 0);
        }
    }
}
