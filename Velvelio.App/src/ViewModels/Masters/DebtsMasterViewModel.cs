/*
 * Lists debts and narrows them with a free-text search, filters for client, workstation, user and
 * status, and an open/closed selector. Every filter raises an event that leads to
 * OnFiltersChanged, which announces HasAnyFilter and refilters. ClearFilters mutes that path while
 * it resets the filters, then refilters once. The listing query is rebuilt from the current filter
 * state in AddConstraintsForListing. A transaction-changed message refreshes the list only when
 * the transaction touches a client debt account.
 */
using FontAwesome.Sharp;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;

using System;
using System.Data;
using System.Linq;

namespace Velvelio.App.ViewModels.Masters
{
    public class DebtsMasterViewModel: BaseMasterViewModel<Debt>, IRecipient<EntityChangedMessage<Transaction>>
    {
        /// <summary>
        /// Set only while ClearFilters resets the filters, so their change events don't refilter
        /// once per filter.
        /// </summary>
        private bool disableAutoRefreshList;

        public IRelayCommand ClearFiltersCommand { get; }
        public SearchBarViewModel SearchBar { get; } = new();
        public PopupFilterViewModel<ClientViewModel> ClientFilter { get; protected set; } = new( IconChar.Users, "Cliente" );
        public WorkstationFilterViewModel WorkstationFilter { get; protected set; } = new();
        public UserFilterViewModel UserFilter { get; protected set; } = new();
        public StatusFilterViewModel StatusFilter { get; protected set; } = new();

        public OpenClosedSelectorViewModel OpenClosedSelector { get; } = new()
        {
            OpenLabel = "Abiertas",
            ClosedLabel = "Cerradas"
        };

        public DebtsMasterViewModel( IDialogService dialogService, INavigationService navigationService ) 
            : base( dialogService, navigationService )
        {
            ClearFiltersCommand = new RelayCommand( ClearFilters );

            SearchBar.QueryChanged += ( object sender, string args ) =>
            {
                OnFiltersChanged();
            };

            ClientFilter.SelectedItemChanged += ( object sender, SelectedItemChangedEventArgs<ClientViewModel> args ) =>
            {
                OnFiltersChanged();
            };

            UserFilter.SelectedItemChanged += ( object sender, SelectedItemChangedEventArgs<UserViewModel> args ) =>
            {
                OnFiltersChanged();
            };

            WorkstationFilter.SelectedItemChanged += ( object sender, SelectedItemChangedEventArgs<WorkstationViewModel> args ) =>
            {
                OnFiltersChanged();
            };

            StatusFilter.SelectedItemChanged += ( object sender, SelectedItemChangedEventArgs<StatusFilterViewModel.Option> args ) =>
            {
                OnFiltersChanged();
            };

            OpenClosedSelector.PropertyChanged += ( object sender, System.ComponentModel.PropertyChangedEventArgs args ) =>
            {
                OnFiltersChanged();
            };
        }

        private void OnFiltersChanged()
        {
            // While muted, HasAnyFilter is not announced and the list is not refiltered;
            // ClearFilters calls this again after unmuting.
            if( disableAutoRefreshList )
            {
                return;
            }


            OnPropertyChanged( nameof(HasAnyFilter) );

            FilterModels();
        }

        private void ClearFilters()
        {
            // Five filters are reset with refresh muted, giving one refilter instead of up to
            // five. The open/closed selector keeps its state.
            disableAutoRefreshList = true;

            SearchBar.SearchQuery = null;
            ClientFilter.SelectedItem = null;
            WorkstationFilter.SelectedItem = null;
            UserFilter.SelectedItem = null;
            StatusFilter.SelectedItem = null;

            disableAutoRefreshList = false;

            OnFiltersChanged();
        }

        public override void OnNavigatedTo( NavigationEvent e )
        {
            base.OnNavigatedTo( e );

            // Clients sorted by name, headed by an entry that wraps no client; each becomes a
            // popup item showing the wrapper's icon and name.
            ClientFilter.Items = Client.All()
                                       .OrderBy( c => c.Name )
                                       .Select( x => new ClientViewModel( x ) )
                                       .Prepend( new ClientViewModel( null ) )
                                       .Select( m =>
                                                new PopupFilterItemViewModel<ClientViewModel>( m, m.Icon, m.Name ) )
                                       .ToList();

            WorkstationFilter.Initialize();
            UserFilter.Initialize();
            StatusFilter.Initialize();

            if( e.Argument is Client client )
            {
                // A client passed by navigation is preselected. The Id is compared as long? so it
                // matches the wrapper's Id, and FirstOrDefault leaves the selection null when no
                // entry matches.
                ClientFilter.SelectedItem = ClientFilter.Items.FirstOrDefault( x =>
                                                (long?)x.Value.Id == client.Id );
            }
        }

        /// <summary>
        /// The open/closed selector is not counted, so changing it alone never makes HasAnyFilter
        /// true.
        /// </summary>
        public bool HasAnyFilter =>
                SearchBar.SearchQuery != null ||
                ClientFilter.SelectedItem != null ||
                WorkstationFilter.SelectedItem != null ||
                UserFilter.SelectedItem != null ||
                StatusFilter.SelectedItem != null;

        protected override void AddConstraintsForListing( ModelQuery<Debt> query )
        {
            base.AddConstraintsForListing( query );

            // Only Debts columns are selected, so the joined tables add no columns to the result.
            // The left join keeps debts that have no transaction, and the newest debts come first.
            query
                .Select( "Debts.*" )
                .LeftJoin( "Transactions", "Transactions.Id", "Debts.TransactionId", "=" )
                .OrderByDesc( "Debts.CreatedAt" )
                .WithRelation( "Account" )
                .WithRelation( "Client" )
                .WithRelation( "Transaction" )
                .WithRelation( "Movement" );

            string search = SearchBar.SearchQuery;

            if( search != null )
            {
                // Reference is matched by prefix only, while names and notes match anywhere in the
                // text. Grouped, so the other filters apply to every alternative of the search.
                query
                    .LeftJoin( "Clients", "Clients.Id", "Debts.ClientId", "=" )
                    .Where( q =>
                    {
                        q.WhereLike( "Reference", search + '%', false, null )
                         .OrWhereLike( "ClientName", "%" + search + "%", false, null )
                         .OrWhereLike( "Clients.Name", "%" + search + "%", false, null )
                         .OrWhereLike( "Transactions.Notes", "%" + search + "%", false, null );

                        // A numeric search also matches the current balance, the initial amount, or
                        // their sum; Accounts is joined by the open/closed scope below.
                        if( decimal.TryParse( search, out var amount ) )
                        {
                            // decimal.TryParse follows the current culture. A search of 1500
                            // matches a balance of 1500, an initial amount of 1500, or a balance
                            // of -500 with an initial amount of 2000.
                            q.OrWhere( "Accounts.BalanceAmount", amount )
                             .OrWhere( "Debts.InitialAmount", amount )
                             .OrWhereRaw( "Accounts.BalanceAmount + Debts.InitialAmount = ?", amount );
                        }
                        return q;
                    } );
            }

            // A selected client restricts by Debts.ClientId. The entry wrapping no client passes
            // its own Id, and the null-conditional covers an item with no value.
            if( ClientFilter.SelectedItem != null )
            {
                query
                    .Where( "Debts.ClientId", ClientFilter.SelectedItem.Value?.Id );
            }

            // Each remaining filter and the open/closed selector add their own constraints to the
            // same query.
            WorkstationFilter.AddScope( query );
            UserFilter.AddScope( query );
            StatusFilter.AddScope( query, true );
            OpenClosedSelector.AddScopeForDebts( query );
        }

        public void Receive( EntityChangedMessage<Transaction> message )
        {
            // Refreshes only for transactions with at least one movement on a client debt account;
            // changes to any other transaction leave the list as it is.
            var hasAccountMovement = message.Entity.Movements.Where( m => m.Account.Type == AccountType.ClientDebtAccount ).Any();

            if( hasAccountMovement )
            {
                RefreshListCommand.Execute( null );
            }
        }
    }
}
