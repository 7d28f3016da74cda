/*
 * Lists account movements with their account and transaction, newest transaction first, and can
 * limit them to a date range. A date range change updates HasAnyFilter and calls the base
 * FilterModels. Two commands open the account's transaction list or the transaction details for a
 * movement.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Masters
{

    public class MovementsMasterViewModel : BaseMasterViewModel<Movement>
    {

        public IRelayCommand<AccountViewModel> OpenAccountDetailsCommand { get; }
        public IRelayCommand<MovementViewModel> OpenTransactionDetailsCommand { get; }

        public IRelayCommand ClearFiltersCommand { get; }


        public DateRangePopupFilterViewModel DateRangeFilter { get; protected set; } = new DateRangePopupFilterViewModel();

        public MovementsMasterViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
            this.OpenAccountDetailsCommand = new RelayCommand<AccountViewModel>(OpenAccountDetails);
            this.OpenTransactionDetailsCommand = new RelayCommand<MovementViewModel>(OpenTransactionDetails);

            DateRangeFilter.DateRangeChanged += (_, _) => OnFiltersChanged();
            this.ClearFiltersCommand = new RelayCommand(ClearFilters);
        }



        /// <summary>
        /// When the command has no parameter, it uses the selected row instead. If that row is not
        /// a MovementViewModel, nothing happens.
        /// </summary>
        private void OpenTransactionDetails(MovementViewModel? movement)
        {
            if (movement is null)
                movement = SelectedModel as MovementViewModel;

            if (movement is not null)
                navigationService.Navigate<TransactionDetailsViewModel>(movement.Model.Transaction);
        }

        /// <summary>
        /// The base constraints are not applied, so this method builds the whole query. Table names
        /// come from nameof plus "s", for example Transactions and Movements.
        /// </summary>
        protected override void AddConstraintsForListing(ModelQuery<Movement> query)
        {
            query.Select("Movements.*")
                .WithRelation(nameof(Movement.Account))
                .WithRelation(nameof(Movement.Transaction))
                .OrderByDesc($"{nameof(Transaction)}s.{nameof(Transaction.TransactionDate)}", $"{nameof(Transaction)}s.{nameof(Transaction.Id)}");
            // Being an inner join, this drops movements that have no matching transaction.
            query.Join($"{nameof(Transaction)}s", $"{nameof(Transaction)}s.Id", $"{nameof(Movement)}s.{nameof(Movement.TransactionId)}", type: "inner join");
            this.DateRangeFilter.AddScope(query);
        }


        /// <summary>
        /// Navigates with the account model, not the view model, as the argument.
        /// </summary>
        public virtual void OpenAccountDetails(AccountViewModel? accountViewModel)
        {
            if (accountViewModel is null)
                return;

            navigationService.Navigate<AccountTransactionsMasterViewModel>(accountViewModel.Model);
        }


        protected void OnFiltersChanged()
        {
            OnPropertyChanged(nameof(HasAnyFilter));
            FilterModels();
        }

        public bool HasAnyFilter =>
            DateRangeFilter.SelectedOption is not null;

        /// <summary>
        /// Does not raise HasAnyFilter itself and depends on DateRangeChanged to reach
        /// OnFiltersChanged.
        /// </summary>
        private void ClearFilters()
        {
            this.DateRangeFilter.SelectedOption = null;
        }
    }

    
}
