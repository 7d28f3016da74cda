/*
 * Combines a search box and four selectable filters (status, user, workstation and transaction
 * type) into one predicate over transactions. It raises FiltersChanged whenever any of them
 * changes. Owners call Initialize to load the filters, listen to FiltersChanged, and call Match on
 * each transaction to rebuild their lists. ClearFilters resets every part but drops any change
 * notifications those resets raise, then sends one notification at the end.
 */
using System;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Controls.Filters;

namespace Velvelio.App.ViewModels.CashReport {
    public class FiltersViewModel : ObservableObject {
        public event EventHandler? FiltersChanged;

        public IRelayCommand ClearFiltersCommand { get; }

        public SearchBarViewModel SearchBar { get; } = new SearchBarViewModel();

        public WorkstationFilterViewModel WorkstationFilter {
            get; protected set;
        } = new WorkstationFilterViewModel();

        public UserFilterViewModel UserFilter {
            get; protected set;
        } = new UserFilterViewModel();

        public TransactionTypeFilterViewModel TypeFilter {
            get; protected set;
        } = new TransactionTypeFilterViewModel();

        public StatusFilterViewModel StatusFilter {
            get; protected set;
        } = new StatusFilterViewModel();

        public FiltersViewModel() {
            ClearFiltersCommand = new RelayCommand(ClearFilters);
            // Every part's change goes through OnFiltersChanged, so listeners only need the single
            // FiltersChanged event.
            StatusFilter.SelectedItemChanged += (sender, args) => OnFiltersChanged();
            UserFilter.SelectedItemChanged += (sender, args) => OnFiltersChanged();
            WorkstationFilter.SelectedItemChanged += (sender, args) => OnFiltersChanged();
            TypeFilter.SelectedItemChanged += (sender, args) => OnFiltersChanged();
            SearchBar.QueryChanged += (sender, args) => OnFiltersChanged();
        }

        /// <summary>
        /// The predicate is passed only to the type filter, and null passes through unchanged. The
        /// other three filters take no argument.
        /// </summary>
        public void Initialize(Predicate<TransactionType>? filter = null) {
            StatusFilter.Initialize();
            UserFilter.Initialize();
            WorkstationFilter.Initialize();
            TypeFilter.Initialize(filter);
        }

        /// <summary>
        /// While this is true, OnFiltersChanged returns early, so each reset inside ClearFilters
        /// stays silent.
        /// </summary>
        private bool isClearingFilters;

        public void ClearFilters() {
            isClearingFilters = true;
            StatusFilter.SelectedItem = null;
            UserFilter.SelectedItem = null;
            WorkstationFilter.SelectedItem = null;
            TypeFilter.SelectedItem = null;
            SearchBar.SearchQuery = string.Empty;
            // The flag must be cleared before the final call, or that call would also return early
            // and listeners would never hear of the reset.
            isClearingFilters = false;
            OnFiltersChanged();
        }

        protected virtual void OnFiltersChanged() {
            if (isClearingFilters)
                return;
            // HasAnyFilter is computed rather than stored, so its change must be raised by hand
            // before listeners are told.
            OnPropertyChanged(nameof(HasAnyFilter));
            FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool HasAnyFilter {
            get {
                // A whitespace-only query is not empty, so it still counts as an active filter
                // here.
                return !string.IsNullOrEmpty(SearchBar.SearchQuery) ||
                    StatusFilter.HasFilter ||
                    UserFilter.HasFilter ||
                    WorkstationFilter.HasFilter ||
                    TypeFilter.HasFilter
                    ;
            }
        }

        private bool MatchSearchQuery(Transaction transaction) {
            var query = SearchBar.SearchQuery;
            if (string.IsNullOrEmpty(query)) {
                return true;
            }
            // A query that parses as an integer, such as "25" or "-5", only matches transactions
            // whose Amount equals that number. It never falls through to the text search, so "25"
            // will not find a description containing "25".
            if (int.TryParse(query, out var queryValue)) {
                return transaction.Amount == queryValue; 
            }
            var comparison = StringComparison.InvariantCultureIgnoreCase;
            // This is a case-insensitive substring search. A null Description or Notes counts as
            // no match.
            if ((transaction.Description?.Contains(query, comparison) ?? false) ||
                (transaction.Notes?.Contains(query, comparison) ?? false)) {
                return true;
            }
            return false;
        }

        public bool Match(Transaction transaction) {
            // Every condition must hold. && stops at the first failure, so the search query is
            // checked last.
            return
                StatusFilter.Match(transaction) &&
                UserFilter.Match(transaction) &&
                WorkstationFilter.Match(transaction) &&
                TypeFilter.Match(transaction)
                && MatchSearchQuery(transaction)
            ;
        }
    }
}
