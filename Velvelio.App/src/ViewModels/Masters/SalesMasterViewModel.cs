/*
 * Lists sales with their client, cash register, transaction, payments and lines, narrowed by a
 * search bar and eight filters. Every filter change goes through OnFiltersChanged, which raises
 * HasAnyFilter and reloads the list through the base class's FilterModels. ClearFilters resets all
 * of them while a flag mutes those events, then reloads once. On every navigation the filter
 * choices are rebuilt, and AddConstraintsForListing turns the current search text and selections
 * into joins and where clauses on the sale query.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using SqlKata;
using SqlKata.Compilers;
using System.Windows;

namespace Velvelio.App.ViewModels.Masters;

public class SalesMasterViewModel : BaseMasterViewModel<Sale>, IRecipient<EntityChangedMessage<AssignedCashRegister>>
{
    /// <summary>
    /// Set only while ClearFilters resets the filters, so the change event each reset raises does
    /// not reload the list.
    /// </summary>
    private bool disableAutoRefreshList = false;

    public IRelayCommand ClearFiltersCommand { get; }

    public Controls.SearchBarViewModel SearchBar { get; } = new();
    public PopupFilterViewModel<CompetenceViewModel> CompetenceFilter { get; protected set; } = new(IconChar.Cube, "Competencia");
    public PopupFilterViewModel<OperationKindViewModel> OperationKindFilter { get; protected set; } = new(IconChar.Tag, "Tipo de trámite");
    public PopupFilterViewModel<ClientViewModel> ClientFilter { get; protected set; } = new(IconChar.Users, "Cliente");
    public PopupFilterViewModel<CashRegisterViewModel> CashRegisterFilter { get; protected set; } = new(IconChar.CashRegister, "Caja");
    public WorkstationFilterViewModel WorkstationFilter { get; protected set; } = new();
    public UserFilterViewModel UserFilter { get; protected set; } = new();
    public StatusFilterViewModel StatusFilter { get; protected set; } = new();
    public DateRangePopupFilterViewModel DateRangeFilter { get; protected set; } = new();

    public SalesMasterViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
    {
        ClearFiltersCommand = new RelayCommand(ClearFilters);

        SearchBar.QueryChanged += (_, _) => OnFiltersChanged();
        CompetenceFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        OperationKindFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        ClientFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        UserFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        WorkstationFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        CashRegisterFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        StatusFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
        DateRangeFilter.DateRangeChanged += (_, _) => OnFiltersChanged();
    }

    private void OnFiltersChanged()
    {
        if (this.disableAutoRefreshList)
            return;

        // HasAnyFilter is computed, so the view only sees it change when it is raised here.
        this.OnPropertyChanged(nameof(HasAnyFilter));
        FilterModels();
    }

    private void ClearFilters()
    {
        // Nine controls are reset, and each change event they raise would otherwise reload the
        // list; with the flag set, the list reloads once, in the call at the end.
        this.disableAutoRefreshList = true;

        SearchBar.SearchQuery = null;
        CompetenceFilter.SelectedItem = null;
        ClientFilter.SelectedItem = null;
        OperationKindFilter.SelectedItem = null;
        WorkstationFilter.SelectedItem = null;
        CashRegisterFilter.SelectedItem = null;
        UserFilter.SelectedItem = null;
        StatusFilter.SelectedItem = null;
        DateRangeFilter.SelectedOption = null;

        this.disableAutoRefreshList = false;

        OnFiltersChanged();
    }

    /// <summary>
    /// An empty but non-null search string would still count as a filter here.
    /// </summary>
    public bool HasAnyFilter
        => SearchBar.SearchQuery is not null
        || CompetenceFilter.SelectedItem is not null
        || ClientFilter.SelectedItem is not null
        || OperationKindFilter.SelectedItem is not null
        || WorkstationFilter.SelectedItem is not null
        || CashRegisterFilter.SelectedItem is not null
        || UserFilter.SelectedItem is not null
        || StatusFilter.SelectedItem is not null
        || DateRangeFilter.SelectedOption is not null;

    public override void OnNavigatedTo(NavigationEvent e)
    {
        // Base navigation handling runs first. Each filter's choices are then rebuilt from All(),
        // so competences, clients and cash registers added since the last visit appear.
        base.OnNavigatedTo(e);

        CompetenceFilter.Items = Competence.All()
            .Select(x => new CompetenceViewModel(x))
            .Select(m =>
            {
                return new PopupFilterItemViewModel<CompetenceViewModel>(m, IconChar.Cube, m.Name);
            })
            .ToList();

        OperationKindFilter.Items = OperationKind.All()
            .Select(x => new OperationKindViewModel(x))
            .Select(m =>
            {
                return new PopupFilterItemViewModel<OperationKindViewModel>(m, IconChar.Tag, m.Name);
            })
            .ToList();


        // Clients are sorted by name, and an entry wrapping a null client is put before them so it
        // always heads the list; its icon and name come from ClientViewModel.
        ClientFilter.Items = Client.All()
            .OrderBy(x => x.Name)
            .Select(x => new ClientViewModel(x))
            .Prepend(new ClientViewModel(null))
            .Select(m =>
            {
                return new PopupFilterItemViewModel<ClientViewModel>(m, m.Icon, m.Name);
            }).ToList();

        CashRegisterFilter.Items = CashRegister.All()
            .Select(x => new CashRegisterViewModel(x))
            .Select(m =>
            {
                return new PopupFilterItemViewModel<CashRegisterViewModel>(m, IconChar.CashRegister, m.Name);
            })
            .ToList();

        // These three filters fill their own choices through Initialize.
        WorkstationFilter.Initialize();
        UserFilter.Initialize();
        StatusFilter.Initialize();
    }

    protected override void AddConstraintsForListing(ModelQuery<Sale> query)
    {
        // The base constraints are applied before this method adds its select, joins and ordering.
        base.AddConstraintsForListing(query);

        {
            // Transactions is left-joined so its Notes and Amount columns can be searched.
            // Selecting only Sales.* keeps joined columns out of the loaded sale rows. Newest
            // sales come first.
            query
                .Select("Sales.*")
                .LeftJoin("Transactions", "Transactions.Id", "Sales.TransactionId", "=")
                .OrderByDesc("Sales.CreatedAt")
                .WithRelation("Client")
                .WithRelation("CashRegister")
                .WithRelation("Transaction.User")
                .WithRelation("Transaction.Workstation")
                .WithRelation("Transaction.CancelsTransaction")
                .WithRelation("OperationKind")
                .WithRelation("Competence")
                .WithRelation("SalePayments.Movement.Account")
                .WithRelation("SalePayments.Debt")
                .WithRelation("SalePayments.PaymentMethod")
                .WithRelation("SaleLines.Movement.Account")
                .WithRelation("SaleLines.Product")
                .WithRelation("SaleLines.Debt")
                ;

            if (SearchBar.SearchQuery is string searchQuery)
            {
                // Parsed with the current culture. A query such as 150 counts as both text and an
                // amount, so a sale matches if its reference starts with 150, a name or note
                // contains it, its transaction amount is 150 or -150, or any payment amount or
                // line price equals 150.
                var isAmount = decimal.TryParse(searchQuery, out decimal amount);

                // Grouped, so the other filters apply to every alternative of the search.
                query
                    .LeftJoin("Clients", "Clients.Id", "Sales.ClientId", "=")
                    .Where(q =>
                    {
                        // Reference is matched only as a prefix, while the name columns and notes
                        // match anywhere. The Clients join is added only when a search is present.
                        q.WhereLike("Reference", $"{searchQuery}%")
                            .OrWhereLike("ClientName", $"%{searchQuery}%")
                            .OrWhereLike("Clients.Name", $"%{searchQuery}%")
                            .OrWhereLike("Transactions.Notes", $"%{searchQuery}%");
                        // A sale is listed once however many of its payments or lines match.
                        if (isAmount)
                            q.OrWhereRaw("ABS(Transactions.Amount) = ?", amount)
                                .OrWhereExists(p => p.From("SalePayments").WhereColumns("SalePayments.SaleId", "=", "Sales.Id").Where("SalePayments.Amount", amount))
                                .OrWhereExists(l => l.From("SaleLines").WhereColumns("SaleLines.SaleId", "=", "Sales.Id").Where("SaleLines.Price", amount));
                        return q;
                    });
            }

            if (CompetenceFilter.SelectedItem is not null)
                query.Where("Sales.CompetenceId", CompetenceFilter.SelectedItem.Value.Model.Id);

            if (OperationKindFilter.SelectedItem is not null)
                query.Where("Sales.OperationKindId", OperationKindFilter.SelectedItem.Value.Model.Id);

            // Value?.Id passes a null id, rather than throwing, when the selected item's Value is
            // null.
            if (ClientFilter.SelectedItem is not null)
                query.Where("Sales.ClientId", ClientFilter.SelectedItem.Value?.Id);

            if (CashRegisterFilter.SelectedItem is not null)
                query.Where("Sales.CashRegisterId", CashRegisterFilter.SelectedItem.Value.Model.Id);
            
            WorkstationFilter.AddScope(query);
            UserFilter.AddScope(query);
            // requiresJoin adds the VoidTransactions join that the status scope reads, since this
            // query does not join it.
            StatusFilter.AddScope(query, requiresJoin: true);

            DateRangeFilter.AddScope(query);
        }
    }

    /// <summary>
    /// CreateModelCommand and ShowCreateButton come from the base class; an assigned cash register
    /// change makes the view re-query both.
    /// </summary>
    public void Receive(EntityChangedMessage<AssignedCashRegister> message)
    {
        CreateModelCommand.NotifyCanExecuteChanged();

        OnPropertyChanged(nameof(ShowCreateButton));
    }
}
