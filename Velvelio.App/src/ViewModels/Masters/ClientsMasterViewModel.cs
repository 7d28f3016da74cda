/*
 * Lists clients with per-client debt and deposit totals attached through query scopes, opens a
 * client's details on command, and computes four account totals split by whether a debt or deposit
 * is linked to a client. AddConstraintsForListing shapes the list query, and OnNavigatedTo fills
 * the four totals only after base.OnNavigatedTo has returned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Messages;
using System.Linq;
using Velvelio.App.ViewModels.Controls;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Masters
{
    public class ClientsMasterViewModel: BaseMasterViewModel<Client>
    {
        public IRelayCommand<Client> OpenClientDetailsCommand { get; }
        /// <summary>
        /// These four totals are set only in OnNavigatedTo, so each holds 0 until the first
        /// navigation.
        /// </summary>
        public decimal PassingClientDebtsAmount { get; private set; }
        public decimal PassingClientDepositsAmount { get; private set; }
        public decimal RegularClientsDebtsAmount { get; private set; }
        public decimal RegularClientsDepositsAmount { get; private set; }

        public ClientsMasterViewModel( IDialogService dialogService, INavigationService navigationService ) 
            : base( dialogService, navigationService )
        {
            OpenClientDetailsCommand = new RelayCommand<Client>( OpenClientDetails );
        }

        private void OpenClientDetails( Client client )
        {
            // A null client, such as one from a command run without a parameter, leaves the
            // navigation undone.
            if( client == null )
            {
                return;
            }

            navigationService.Navigate<ClientDetailsViewModel>( client );
        }

        /// <summary>
        /// Adds the per-client debt and deposit totals through scopes. The base constraints are not
        /// added here.
        /// </summary>
        protected override void AddConstraintsForListing( ModelQuery<Client> query )
        {
            // Selecting Clients.* keeps the client's own columns in the result alongside whatever
            // the two scopes contribute.
            query
                .Select( "Clients.*" )
                .WithScope( Client.DebtsAmountScope )
                .WithScope( Client.DepositsAmountScope );
        }

        public override void OnNavigatedTo( NavigationEvent e )
        {
            // Totals on the linked accounts, negated for display. Rows with no ClientId count as
            // passing clients and rows with one as regular clients.
            base.OnNavigatedTo( e );

            // For example, passing-client debt accounts holding -50 and -20 sum to -70, which is
            // stored as 70.
            PassingClientDebtsAmount = -Debt.Where( "ClientId", null )
                                         .Join( "Accounts", "AccountId", "Accounts.Id", "=", "inner join" )
                                         .Sum<decimal>( "Accounts.BalanceAmount" );

            PassingClientDepositsAmount = -Deposit.Where( "ClientId", null )
                                                  .Join( "Accounts", "AccountId", "Accounts.Id", "=", "inner join" )
                                                  .Sum<decimal>( "Accounts.BalanceAmount" );

            // The "!=" null form picks the rows that do have a ClientId, which are exactly the
            // rows the two sums above leave out.
            RegularClientsDebtsAmount = -Debt.Where( "ClientId", "!=", null )
                                             .Join( "Accounts", "AccountId", "Accounts.Id", "=", "inner join" )
                                             .Sum<decimal>( "Accounts.BalanceAmount" );

            RegularClientsDepositsAmount = -Deposit.Where( "ClientId", "!=", null )
                                                   .Join( "Accounts", "AccountId", "Accounts.Id", "=", "inner join" )
                                                   .Sum<decimal>( "Accounts.BalanceAmount" );
        }
    }
}
