/*
 * Lists transactions, newest transaction date first, with their movements, user and workstation,
 * narrowed by a search bar and five filters. Filter events go through OnFiltersChanged, which
 * raises HasAnyFilter and reloads via FilterModels. ClearFilters mutes those events while it
 * resets the filters and reloads once at the end. Navigation re-initializes the filters that fill
 * their own choices, and a command opens the movements list.
 */
using FontAwesome.Sharp;
using Humanizer;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.Database.Eloquent;
using System.Windows;

namespace Velvelio.App.ViewModels.Masters;

public class TransactionsMasterViewModel : BaseMasterViewModel<Transaction>
{
    /// <summary>
    /// True only inside ClearFilters; while it is set, filter change events neither raise
    /// HasAnyFilter nor reload the list.
    /// </summary>
    private bool disableAutoRefreshList = false;

    public IRelayCommand OpenMovementsListCommand { get; }
    public IRelayCommand ClearFiltersCommand { get; }

    public SearchBarViewModel SearchBar { get; } = new();
    public WorkstationFilterViewModel WorkstationFilter { get; protected set; } = new();
    public UserFilterViewModel UserFilter { get; protected set; } = new();
    public TransactionTypeFilterViewModel TypeFilter { get; protected set; } = new();
    public StatusFilterViewModel StatusFilter { get; protected set; } = new();
    public DateRangePopupFilterViewModel DateRangeFilter { get; protected set; } = new();

    public TransactionsMasterViewModel(IDialogService dialogService, INavigationService navigationService)
        : base(dialogService, navigationService)
    {
        OpenMovementsListCommand = new RelayCommand(OpenMovementsList);
        ClearFiltersCommand = new RelayCommand(ClearFilters);

        SearchBar.QueryChanged += (_, _) => OnFiltersChanged();
        UserFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        WorkstationFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        TypeFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        StatusFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        DateRangeFilter.DateRangeChanged += (_, _) => OnFiltersChanged();
    }
    private void OnFiltersChanged()
    {
        if (this.disableAutoRefreshList)
            return;

        this.OnPropertyChanged(nameof(HasAnyFilter));
        FilterModels();
    }

    private void ClearFilters()
    {
        // Six resets could otherwise mean up to six reloads; with the flag set they cause none,
        // and the final call reloads once.
        this.disableAutoRefreshList = true;

        SearchBar.SearchQuery = null;
        WorkstationFilter.SelectedItem = null;
        UserFilter.SelectedItem = null;
        TypeFilter.SelectedItem = null;
        StatusFilter.SelectedItem = null;
        DateRangeFilter.SelectedOption = null;

        this.disableAutoRefreshList = false;

        OnFiltersChanged();
    }

    /// <summary>
    /// Checks exactly the six controls that ClearFilters sets to null, so it evaluates to false
    /// right after clearing.
    /// </summary>
    public bool HasAnyFilter
        => SearchBar.SearchQuery is not null
        || WorkstationFilter.SelectedItem is not null
        || UserFilter.SelectedItem is not null
        || TypeFilter.SelectedItem is not null
        || StatusFilter.SelectedItem is not null
        || DateRangeFilter.SelectedOption is not null;

    private void OpenMovementsList()
    {
        this.navigationService.Navigate<MovementsMasterViewModel>();
    }

    public override void OnNavigatedTo(NavigationEvent e)
    {
        // Base navigation runs first; Initialize then fills the user, workstation, type and status
        // choices on every visit.
        base.OnNavigatedTo(e);

        UserFilter.Initialize();
        WorkstationFilter.Initialize();
        TypeFilter.Initialize();
        StatusFilter.Initialize();
    }

    protected override void AddConstraintsForListing(ModelQuery<Transaction> query)
    {

        {
            // Selects only transaction columns and loads each transaction's cancelled transaction,
            // its movements with their accounts, its user and its workstation alongside it.
            query.Select("Transactions.*")
                .OrderByDesc("Transactions.TransactionDate")
                .WithRelation("CancelsTransaction")
                .WithRelation("Movements.Account")
                .WithRelation("User")
                .WithRelation("Workstation");

            // Description and notes are matched anywhere in the text. The matches are grouped so
            // the other filters still apply to them.
            if (SearchBar.SearchQuery is string searchQuery)
            {
                query.Where(q =>
                {
                    q
                        .WhereLike("Transactions.Description", $"%{searchQuery}%")
                        .OrWhereLike("Transactions.Notes", $"%{searchQuery}%");

                    // For numeric queries, movement amounts match regardless of sign; a
                    // transaction is listed once however many of its movements match.
                    if (decimal.TryParse(searchQuery, out decimal amount))
                    {
                        // Transactions.Amount is compared with its sign, while movements use ABS.
                        // So 150 finds a transaction of 150 or any movement of 150 or -150, but
                        // -150 matches only a transaction amount of -150, since an absolute value
                        // never equals a negative number.
                        q
                            .OrWhere("Transactions.Amount", amount)
                            .OrWhereExists(m => m.From("Movements").WhereColumns("Movements.TransactionId", "=", "Transactions.Id")
                            .WhereRaw("ABS(Movements.Amount) = ?", amount));
                    }
                    return q;
                });
            }

            UserFilter.AddScope(query);
            TypeFilter.AddScopeWithoutHiddenTransactions(query);
            // The status scope is asked to add its own join, because this query selects from
            // Transactions alone.
            StatusFilter.AddScope(query, requiresJoin: true);
            WorkstationFilter.AddScope(query);

            DateRangeFilter.AddScope(query);
        };
    }
}
