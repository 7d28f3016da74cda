/*
 * Lists customer deposits and narrows them with eight filter controls: search, client,
 * workstation, user, destination, status, date range and open/closed. Every filter raises a change
 * event that goes to OnFiltersChanged, which updates HasAnyFilter and calls the base FilterModels
 * unless ClearFilters has switched the refresh off. OnNavigatedTo loads the client and destination
 * choices from the database and can preselect a bank or cash register passed as the navigation
 * argument. AddConstraintsForListing builds the deposit query, and PrintDeposits reuses it so the
 * PDF shows the same rows as the screen. Receive refreshes the list when a changed transaction
 * moves money on a client deposit account.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Messages;
using Velvelio.Database.Eloquent;
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Printing.Documents;
using Velvelio.App.Services;
using Velvelio.App.Services.Printing;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using FontAwesome.Sharp;
using QuestPDF.Fluent;

namespace Velvelio.App.ViewModels.Masters
{
    public class DepositsMasterViewModel : BaseMasterViewModel<Deposit>,

        IRecipient<EntityChangedMessage<Transaction>>
    {

        private readonly IPrintService printer;


        public IRelayCommand ClearFiltersCommand { get; }

        public IRelayCommand PrintDepositsCommand { get; }



        public SearchBarViewModel SearchBar { get; } = new();

        public PopupFilterViewModel<ClientViewModel> ClientFilter { get; protected set; } = new PopupFilterViewModel<ClientViewModel>(IconChar.Users, "Cliente");

        public WorkstationFilterViewModel WorkstationFilter { get; protected set; } = new WorkstationFilterViewModel();

        public UserFilterViewModel UserFilter { get; protected set; } = new UserFilterViewModel();

        public PopupFilterViewModel<object> DestinationFilter { get; protected set; } = new PopupFilterViewModel<object>(IconChar.University, "Banco/Caja");

        public StatusFilterViewModel StatusFilter { get; protected set; } = new StatusFilterViewModel();


        public OpenClosedSelectorViewModel OpenClosedSelector { get; } = new OpenClosedSelectorViewModel
        {
            OpenLabel = "Abiertos",
            ClosedLabel = "Cerrados"
        };


        public DateRangePopupFilterViewModel DateRangeFilter { get; protected set; } = new DateRangePopupFilterViewModel();


        /// <summary>
        /// Set only while ClearFilters resets the controls, so that the resets do not each trigger
        /// a refresh.
        /// </summary>
        private bool disableAutoRefreshList;

        public DepositsMasterViewModel(
            IDialogService dialogService, INavigationService navigationService, IPrintService printService) : base(dialogService, navigationService)
        {
            this.printer = printService;
            this.ClearFiltersCommand = new RelayCommand(ClearFilters);
            this.PrintDepositsCommand = new RelayCommand(PrintDeposits);

            // all filter controls call this handler to trigger a model list refresh
            SearchBar.QueryChanged += (_, _) => OnFiltersChanged();
            ClientFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
            UserFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
            DestinationFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
            WorkstationFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
            StatusFilter.SelectedItemChanged += (_, _) => OnFiltersChanged();
            DateRangeFilter.DateRangeChanged += (_, _) => OnFiltersChanged();

            OpenClosedSelector.PropertyChanged += (_, _) => OnFiltersChanged();
        }




        /// <summary>
        /// Gets the new listing from the base FilterModels, which is expected to run
        /// AddConstraintsForListing again with the current filter values.
        /// </summary>
        private void OnFiltersChanged()
        {
            if (this.disableAutoRefreshList)
                return;

            OnPropertyChanged(nameof(HasAnyFilter));
            FilterModels();
        }

        /// <summary>
        /// Leaves OpenClosedSelector as it is, because only the popup filters and the search text
        /// are reset.
        /// </summary>
        private void ClearFilters()
        {
            // Each assignment below may raise its control's change event. The flag makes those
            // events return early, so the seven resets lead to a single refresh at the end instead
            // of one each.
            this.disableAutoRefreshList = true;
            {
                this.SearchBar.SearchQuery = null;
                this.ClientFilter.SelectedItem = null;
                this.DestinationFilter.SelectedItem = null;
                this.WorkstationFilter.SelectedItem = null;
                this.UserFilter.SelectedItem = null;
                this.StatusFilter.SelectedItem = null;
                this.DateRangeFilter.SelectedOption = null;
            }
            this.disableAutoRefreshList = false;

            // Runs once after the flag is cleared, so HasAnyFilter and the list are updated in a
            // single pass.
            OnFiltersChanged();
        }




        /// <summary>
        /// Items are matched by Id rather than by reference, because OnNavigatedTo builds them from
        /// a fresh database read. If no item matches, FirstOrDefault gives null and the filter
        /// stays empty. An argument of any other type is ignored.
        /// </summary>
        private void AddStartingConstraintsForListing(object obj)
        {
            switch (obj)
            {
                case Bank bank:
                    DestinationFilter.SelectedItem = DestinationFilter.Items.Where(x => x.Value is Bank bank2 && bank2.Id == bank.Id).FirstOrDefault();
                    break;
                case CashRegister cashRegister:
                    DestinationFilter.SelectedItem = DestinationFilter.Items.Where(x => x.Value is CashRegister cashRegister2 && cashRegister2.Id == cashRegister.Id).FirstOrDefault();
                    break;
            }
        }

        public override void OnNavigatedTo(NavigationEvent e)
        {
            base.OnNavigatedTo(e);

            // The list is sorted by name, and an empty ClientViewModel is put in front of it, so
            // the first choice in the popup is a client with no data.
            ClientFilter.Items = Model.All<Client>()
                .OrderBy(c => c.Name)
                .Select(x => new ClientViewModel(x))
                .Prepend(new ClientViewModel())
                .Select(m => new PopupFilterItemViewModel<ClientViewModel>(m, m.Icon, m.Name))
                .ToList();

            // destination selector
            var accounts = Model.All<Bank>()
                .OrderBy(c => c.Name)
                .Select(x => new PopupFilterItemViewModel<object>(x, IconChar.University, x.Name));

            var cashRegisters = Model.All<CashRegister>()
                .OrderBy(c => c.Name)
                .Select(x => new PopupFilterItemViewModel<object>(x, IconChar.CashRegister, x.Name));

            DestinationFilter.Items = accounts.Concat(cashRegisters).ToList();

            WorkstationFilter.Initialize();
            UserFilter.Initialize();
            StatusFilter.Initialize();

            // Must run after the destination items are assigned above, because
            // AddStartingConstraintsForListing searches those items.
            if (e.Argument is not null)
            {
                AddStartingConstraintsForListing(e.Argument);
            }
        }

        /// <summary>
        /// Any search text that is not null, including an empty string, counts as a filter. The
        /// open/closed selector is not taken into account.
        /// </summary>
        public Boolean HasAnyFilter =>
            SearchBar.SearchQuery != null ||
            ClientFilter.SelectedItem is not null ||
            WorkstationFilter.SelectedItem is not null ||
            UserFilter.SelectedItem is not null ||
            StatusFilter.SelectedItem is not null ||
            DestinationFilter.SelectedItem is not null ||
            DateRangeFilter.SelectedOption is not null;




        protected override void AddConstraintsForListing(ModelQuery<Deposit> query)
        {
            base.AddConstraintsForListing(query);


            // The left join keeps deposits that have no transaction, and selecting only Deposits.*
            // keeps joined columns out of the Deposit rows. Rows are ordered newest first.
            query.Select("Deposits.*")
                .LeftJoin("Transactions", "Transactions.Id", "Deposits.TransactionId")
                .OrderByDesc("Deposits.CreatedAt")
                .WithRelation(nameof(Deposit.Account))
                .WithRelation(nameof(Deposit.Client))
                .WithRelation(nameof(Deposit.Transaction))
                .WithRelation(nameof(Deposit.Movement))
                .WithRelation(nameof(Deposit.Bank));


            var searchQuery = SearchBar.SearchQuery;
            if (searchQuery is not null)
            {
                // Grouped, so the other filters apply to every alternative of the search.
                query.LeftJoin("Clients", "Clients.Id", "Deposits.ClientId")
                .Where(q =>
                {
                    // The reference matches only as a prefix, for example "AB" matches "AB123".
                    // The client name fields and transaction notes match the text anywhere.
                    q.WhereLike("Reference", searchQuery + "%")
                    .OrWhereLike("ClientName", "%" + searchQuery + "%")
                    .OrWhereLike("Clients.Name", "%" + searchQuery + "%")
                    .OrWhereLike("Transactions.Notes", "%" + searchQuery + "%");

                    // A numeric query also matches amounts. A deposit matches when its account balance
                    // equals the negated amount, when its initial amount equals it, or when the two
                    // sum to it. For example, with InitialAmount 100 and BalanceAmount -40, searching
                    // 60 matches the sum. Accounts is joined by the open/closed scope below.
                    if (Decimal.TryParse(searchQuery, out var amount))
                    {
                        q.OrWhere("Accounts.BalanceAmount", -amount)
                        .OrWhere("Deposits.InitialAmount", amount)
                        .OrWhereRaw("Accounts.BalanceAmount + Deposits.InitialAmount = ?", amount);
                    }
                    return q;
                });
            }



            if (ClientFilter.SelectedItem is not null)
            {
                // Filters by the selected client's Id. For the empty client added in
                // OnNavigatedTo, this is that model's default Id.
                query.Where("Deposits.ClientId", ClientFilter.SelectedItem.Value?.Id);
            }

            // banks and cash registers both deposit to typed accounts, therefore these are filtered by their own column
            if (this.DestinationFilter.SelectedItem is not null)
            {
                // A value that is neither a Bank nor a CashRegister adds no condition.
                switch (this.DestinationFilter.SelectedItem.Value)
                {
                    case Bank bank:
                        query.Where("Deposits.BankId", bank.Id);
                        break;
                    case CashRegister cashRegister:
                        query.Where("Deposits.CashRegisterId", cashRegister.Id);
                        break;
                }
            }

            this.WorkstationFilter.AddScope(query);
            this.UserFilter.AddScope(query);
            // The status filter is the only scope called with an extra argument.
            this.StatusFilter.AddScope(query, true);
            this.DateRangeFilter.AddScope(query);
            // Also provides the Accounts join that the numeric search above depends on.
            this.OpenClosedSelector.AddScopeForDeposits(query);
        }



        /// <summary>
        /// Builds a new query with the same constraints as the screen listing and loads every
        /// matching row with Get. The date range bounds are passed to the document along with the
        /// rows.
        /// </summary>
        public void PrintDeposits()
        {
            var query = Model<Deposit>.NewQuery();
            this.AddConstraintsForListing(query);

            var deposits = query.Get().Select(x => new DepositViewModel(x)).ToList();

            var document = new DepositDocumentView(deposits, this.DateRangeFilter.FromDate, this.DateRangeFilter.ToDate);
            // GeneratePdf is the QuestPDF extension that renders the document to bytes, and the
            // print service receives those bytes together with the document's file name.
            printer.Print(document.GeneratePdf(), document.GetFileName());
        }

        public void Receive(EntityChangedMessage<Transaction> message)
        {
            // Each movement's Account is read here, so the message's transaction must have its
            // movements and their accounts loaded.
            if (message.Entity.Movements
                .Where(m => m.Account.Type == AccountType.ClientDepositAccount)
                .Any())
            {
                RefreshListCommand.Execute(null);
            }
        }
    }


}
