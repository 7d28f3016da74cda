/*
 * Lists the movements of one account with a running balance beside each row, and sums the
 * movements that fall inside the chosen date range. Navigation supplies the account, optionally
 * with a preset date range. Every date-range change clears the cached sum, raises change
 * notifications and refilters, which also drops the cached balances. The balances are rebuilt
 * lazily over the account's whole history, starting from its current balance. They are then joined
 * by movement id onto the filtered rows, so each row shows the balance as it stood right after
 * that movement.
 */
using FontAwesome.Sharp;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Controls;
using Velvelio.Database.Eloquent;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Velvelio.App.ViewModels.Masters
{
    /// <summary>
    /// Navigation argument that opens an account's movements with the date filter preset to Start
    /// through End; OnNavigatedTo passes both dates to SetCustomRange.
    /// </summary>
    public class AccountTransactionsListRequest
    {
        public AccountTransactionsListRequest( Account account, DateTime start, DateTime end )
        {
            Account = account;
            Start = start;
            End = end;
        }

        public Account Account { get; }

        public DateTime Start { get; }

        public DateTime End { get; }
    }

    public class AccountTransactionsMasterViewModel: MovementsMasterViewModel
    {
        /// <summary>
        /// Running balance after each movement, keyed by movement id; built on first read of
        /// Balances and cleared on every refilter.
        /// </summary>
        private List<(long MovementId, decimal Balance)> balances;
        /// <summary>
        /// Cached date-range sum; null means stale, and OnFiltersChanged resets it so the next read
        /// of FilteredBalanceAmount queries the database again.
        /// </summary>
        private decimal? filteredBalanceAmount;

        public override string Title => $"Cuenta: {Account.Name}";

        public AccountViewModel Account { get; set; }

        public List<(long MovementId, decimal Balance)> Balances
        {
            get
            {
                if( balances == null )
                {
                    CalculateBalances();
                }

                return balances;
            }
        }

        public string CurrentBalanceDisplayText =>
            GetCurrentBalanceDisplayText( Account.Model.GetCurrentBalance() );

        public bool CurrentBalanceDisplayTextIsNegative =>
            GetCurrentBalanceDisplayTextIsNegative( Account.CurrentBalanceAmount );

        private decimal GetFilteredBalanceAmount()
        {
            // A missing bound leaves that side open. Each bound is widened to whole days, so a
            // range from day 3 to day 5 of a month covers day 3 at 00:00:00 through day 5 at
            // 23:59:59.
            DateTime start = DateRangeFilter.FromDate ?? DateTime.MinValue;
            DateTime end = DateRangeFilter.ToDate ?? DateTime.MaxValue;

            // Transactions is joined because the date lives on the transaction, not on the
            // movement; only this account's movement amounts are summed.
            return Movement.Select( "Amount" )
                .Where( "AccountId", Account.Model.Id )
                .Join( "Transactions","Transactions.Id" ,"Movements.TransactionId","=","inner join" )
                .Where( "TransactionDate", ">=", new DateTime( start.Year, start.Month, start.Day, 0, 0, 0 ) )
                .Where( "TransactionDate", "<=", new DateTime( end.Year, end.Month, end.Day, 23, 59, 59 ) )
                .Sum<decimal>( "Movements.Amount"  );
        }

        public decimal FilteredBalanceAmount
        {
            get
            {
                if (!this.filteredBalanceAmount.HasValue)
                {
                    filteredBalanceAmount = GetFilteredBalanceAmount();

                    return filteredBalanceAmount.Value;
                }
                else
                {
                    return filteredBalanceAmount.Value;
                }
            }
        }

        public bool FilteredBalanceIsNegative => FilteredBalanceAmount < 0;

        public string FilteredBalanceText
        {
            get
            {
                // With no filter active the sum is not shown, so the unfiltered list displays no
                // total.
                if( !HasAnyFilter )
                {
                    return "";
                }

                return $"Sumatoria: {FilteredBalanceAmount:C}";
            }
        }

        protected override void FilterModels()
        {
            // Dropping the balances before refiltering makes the next read of MovementsViewModels
            // recompute them; the notification afterwards tells the view to re-read the joined
            // rows.
            balances = null;
            base.FilterModels();

            OnPropertyChanged( nameof(MovementsViewModels) );
        }

        public string FilteredBalanceInfoText
        {
            get
            {
                if( !HasAnyFilter )
                {
                    return string.Empty;
                }

                return "Sumatoria de todos los movimientos entre el " +
                    $"{DateRangeFilter.FromDate:dd/MM/yyyy} y el {DateRangeFilter.ToDate:dd/MM/yyyy}.";
            }
        }

        public void OnFiltersChanged()
        {
            OnPropertyChanged( nameof(HasAnyFilter) );

            // The cache is cleared before the notifications, so bindings that re-read
            // FilteredBalanceAmount get a fresh sum instead of the previous range's.
            filteredBalanceAmount = null;

            OnPropertyChanged( nameof(FilteredBalanceAmount) );
            OnPropertyChanged( nameof(FilteredBalanceText) );
            OnPropertyChanged( nameof(FilteredBalanceInfoText) );
            OnPropertyChanged( nameof(FilteredBalanceIsNegative) );

            FilterModels();
        }

        public string InfoText => Account.InfoText;

        public override IconChar Icon => Account.Icon;

        public string UnusedDepositsInfoText
        {
            get
            {
                var (balance, depositsCount) = Account.Model.GetUnusedDeposits();

                // The balance is shown negated: a balance of -250 with two deposits reads as two
                // unused deposits totalling 250 in the current currency format.
                string infoText = depositsCount switch
                {
                    0 => "La cuenta no posee depósitos sin utilizar.",
                    1 =>
                        $"La cuenta posee un depósito sin utilizar por un total de {-balance:C}.",
                    _ =>
                        $"La cuenta posee {depositsCount} depósitos sin utilizar por un total de {-balance:C}.",
                };

                return infoText;
            }
        }

        public RelayCommand OpenAccountDepositsCommand { get; }

        /// <summary>
        /// Only bank and cash accounts have a deposits screen; OpenAccountDeposits returns early
        /// for any other type.
        /// </summary>
        public bool CanHaveDeposits => 
            Account.Model.Type == AccountType.BankAccount || 
            Account.Model.Type == AccountType.CashAccount;

        public AccountTransactionsMasterViewModel( IDialogService dialogService, INavigationService navigationService )
            : base( dialogService, navigationService )
        {
            OpenAccountDepositsCommand = new RelayCommand( OpenAccountDeposits );

            // Date-range changes go through OnFiltersChanged, the one path that resets the cached
            // sum and refilters.
            DateRangeFilter.DateRangeChanged += ( object sender, EventArgs args ) =>
            {
                OnFiltersChanged();
            };
        }

        private void OpenAccountDeposits()
        {
            if( !CanHaveDeposits )
            {
                return;
            }

            // The linked bank or cash register is looked up by account id and handed to the
            // deposits screen; FirstOrDefault yields null when no row is linked, and that null is
            // still passed as the argument.
            if( Account.Type == AccountType.BankAccount )
            {
                var bank = Bank.Select( "*" ).Where( "AccountId", "=", Account.Model.Id ).FirstOrDefault();

                navigationService.Navigate<DepositsMasterViewModel>( bank );
            }

            if( Account.Type == AccountType.CashAccount )
            {
                var cashRegister = CashRegister.Select( "*" ).Where( "CashAccountId", "=", Account.Model.Id ).FirstOrDefault();

                navigationService.Navigate<DepositsMasterViewModel>( cashRegister );
            }
        }

        protected override void AddConstraintsForListing( ModelQuery<Models.Movement> query )
        {
            base.AddConstraintsForListing( query );

            // Restricts the listing to this account, so Account must already be set when the query
            // is built.
            query
              .Where( "AccountId", Account.Model.Id );
        }

        /// <summary>
        /// The inner join keeps the order of ModelsList and drops any filtered movement without a
        /// balance entry; each row is a new MovementViewModel carrying the balance after that
        /// movement.
        /// </summary>
        public IEnumerable<MovementViewModel> MovementsViewModels =>
            ModelsList.Join( Balances,
                m => m.Model.Id,
                b => b.MovementId,
                ( m, b ) => new MovementViewModel( m.Model ) { Balance = b.Balance } )
                .ToList();

        public void CalculateBalances()
        {
            // Reads every movement of the account regardless of the active filters, newest
            // transaction first, with transaction id breaking ties on equal dates, so balances
            // stay right when the list is filtered.
            var movements = Movement
                .Select( "m.Id", "m.Amount" )
               .From( "Movements as m" )
               .Join( "Transactions as t", "t.Id", "m.TransactionId", "=", "inner join" )
               .Where( "m.AccountId", Account.Model.Id )
               .OrderByDesc( "t.TransactionDate", "t.Id" )
               .Get();

            // Walks backward from the current balance: each movement is recorded before its own
            // amount is removed, so it gets the balance right after it. With a current balance of
            // 100, a newest movement of +30 and a next one of -20, the entries are 100, 70 and 90.
            decimal currentBalance = Account.Model.GetCurrentBalance();

            balances = new List<(long MovementId, decimal Balance)>();

            foreach( Movement movement in movements )
            {
                balances.Add( (movement.Id, currentBalance) );

                currentBalance -= movement.Amount;
            }
        }

        public override void OnNavigatedTo( NavigationEvent e )
        {
            // Account is replaced before base.OnNavigatedTo, so any listing the base starts is
            // built for the new account. Only the plain account argument raises Title and Icon
            // changes.
            if( e.Argument is Account account )
            {
                Account = new AccountViewModel( account );

                OnPropertyChanged( nameof(Title) );
                OnPropertyChanged( nameof(Icon) );
            }
            else if( e.Argument is AccountTransactionsListRequest request )
            {
                Account = new AccountViewModel( request.Account );

                DateRangeFilter.SetCustomRange( request.Start, request.End );
            }

            base.OnNavigatedTo( e );
        }

        public override void OpenAccountDetails( AccountViewModel accountViewModel )
        {
            if( accountViewModel == null )
            {
                return;
            }

            // A null view model or the account this screen already holds is ignored; any other
            // account goes to the base.
            if( accountViewModel == Account )
            {
                return;
            }

            base.OpenAccountDetails( accountViewModel );
        }

        private static string GetCurrentBalanceDisplayText( decimal balanceAmount )
        {
            return $"Saldo: {balanceAmount:C}";
        }

        private static bool GetCurrentBalanceDisplayTextIsNegative( decimal balanceAmount )
        {
            return balanceAmount < 0;
        }
    }
}
