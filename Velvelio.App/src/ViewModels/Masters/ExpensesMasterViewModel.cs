/*
 * Lists expense accounts by name, leaves out accounts that are hidden at the default permission
 * level, and loads each account's balance for the selected date range. The date range starts at
 * this month, and when it changes OnFiltersChanged updates HasAnyFilter and CurrentBalanceHeader
 * and runs a full RefreshListCommand. A changed transaction that has a movement on an expenses
 * account also refreshes the list. Two commands open the account's transaction list and the
 * expenses configuration page.
 */
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.Database.Eloquent;
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Linq;

namespace Velvelio.App.ViewModels.Masters
{
    public class ExpensesMasterViewModel : BaseMasterViewModel<Expense>,
        IRecipient<EntityChangedMessage<Transaction>>
    {
        public override string Title => "Egresos";


        // commands
        public IRelayCommand<Expense> OpenAccountDetailsCommand { get; }
        public IRelayCommand ClearFiltersCommand { get; }
        public IRelayCommand OpenConfigCommand { get; }

        // filters
        public DateRangePopupFilterViewModel DateRangeFilter { get; protected set; } = new DateRangePopupFilterViewModel();

        public ExpensesMasterViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
            this.OpenAccountDetailsCommand = new RelayCommand<Expense>(OpenAccountDetails);

            // The default is set before the handler on the next line is attached, so building the
            // view model does not start a refresh.
            DateRangeFilter.SelectedOption = DateRangeViewModel.ThisMonth;
            DateRangeFilter.DateRangeChanged += (_, _) => OnFiltersChanged();
            this.ClearFiltersCommand = new RelayCommand(ClearFilters);

            this.OpenConfigCommand = new RelayCommand(OpenConfig);
        }

        /// <summary>
        /// The header follows the date range: "período" when a range is selected and "desde el
        /// inicio" when none is.
        /// </summary>
        public String CurrentBalanceHeader =>
            this.DateRangeFilter.SelectedOption is not null ?
        "Total gastos en el período" :
        "Total gastos desde el inicio";





        private void OpenAccountDetails(Expense expense)
        {
            if (expense is null)
                return;

            // Passes the expense's Account as the navigation argument for the account transaction
            // list.
            navigationService.Navigate<AccountTransactionsMasterViewModel>(expense.Account);
        }

        private void OpenConfig()
        {
            navigationService.Navigate<ConfigIndexViewModel>(new ConfigNavigationRequest(typeof(ConfigExpensesViewModel)));
        }


        protected override void AddConstraintsForListing(ModelQuery<Expense> query)
        {
            base.AddConstraintsForListing(query);

            query.OrderBy("Name");

            // exclude hidden accounts
            query.WhereNotIn("AccountId",
                Account.GetHiddenAccounts(AccountPermissionLevel.Default).Select(a => a.Id));

            // The balance is computed inside the Account relation from the current date range, or
            // from the beginning without one. Any change to the range therefore needs a full
            // refresh to update the totals.
            var hasRange = this.DateRangeFilter.HasFilter;
            // hasRange is read once while the query is built. With no range, both bounds are null
            // and the balance covers all dates.
            query.WithRelation("Account", q =>
            {
                ((ModelQuery<IModel>)q).Select("Accounts.*");
                Account.BalanceBetweenDatesScope(q, hasRange ? this.DateRangeFilter.FromDate : null, hasRange ? this.DateRangeFilter.ToDate : null);
            });
        }

        public void Receive(EntityChangedMessage<Transaction> message)
        {
            if (message.Entity.Movements
                .Where(m => m.Account.Type == AccountType.ExpensesAccount)
                .Any())
            {
                RefreshListCommand.Execute(null);
            }
        }



        private void OnFiltersChanged()
        {
            OnPropertyChanged(nameof(HasAnyFilter));
            OnPropertyChanged(nameof(CurrentBalanceHeader));

            // Uses RefreshListCommand instead of FilterModels, because the balances loaded with
            // the Account relation depend on the range.
            RefreshListCommand.Execute(null);
        }

        public Boolean HasAnyFilter =>
            DateRangeFilter.SelectedOption is not null;

        /// <summary>
        /// Only HasAnyFilter is raised here. The list refresh and the header update come from
        /// OnFiltersChanged when the filter raises DateRangeChanged.
        /// </summary>
        private void ClearFilters()
        {
            this.DateRangeFilter.SelectedOption = null;
            OnPropertyChanged(nameof(HasAnyFilter));
        }
    }
}
