/*
 * Keeps a date range chosen either from the presets or from two free dates, and uses it to filter
 * transactions. Selecting a preset copies its bounds into the date fields. Editing a date looks
 * for a preset with exactly those bounds and otherwise switches to Custom. Every change ends in
 * OnDateRangeChanged, which checks the date order and raises DateRangeChanged. AddScope and Match
 * read the normalised FromDate and ToDate only while an option is selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using SqlKata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Controls.Filters
{
    public class DateRangePopupFilterViewModel : ObservableObject
    {
        private bool isPopupOpen;
        /// <summary>
        /// Includes Custom; ChangeToCustomRangeIfNecessary and SetCustomRange look it up here and
        /// get null if Options is replaced by a list without it.
        /// </summary>
        private IEnumerable<DateRangeViewModel> options = DateRangeViewModel.AllRanges;
        private DateRangeViewModel selectedOption;
        private DateTime? fromDate = DateTime.MinValue;
        private DateTime? toDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
        private string errorMessage = string.Empty;
        private bool canClearFilterButton = true;
        private bool showDatePickers = true;

        public DateRangePopupFilterViewModel()
        {
            // Enabled only while an option is selected and clearing is allowed; every setter that
            // changes either condition calls NotifyCanExecuteChanged.
            ClearFilterCommand = new RelayCommand(ClearFilter,
                () => CanClearFilterButton && HasFilter);

            AcceptPopupCommand = new RelayCommand(AcceptPopup);

            TogglePopupCommand = new RelayCommand(TogglePopup);
        }

        public event EventHandler DateRangeChanged;

        public bool IsPopupOpen
        {
            get => isPopupOpen;
            set => SetProperty(ref isPopupOpen, value);
        }

        public IEnumerable<DateRangeViewModel> Options
        {
            get => options;
            set => SetProperty(ref options, value);
        }

        public string Label => SelectedOption?.Label ?? "Fecha";

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        /// <summary>
        /// Rebuilds the stored date at 23:59:59 of its day, or of 1 January of year 1 when unset,
        /// so a picked value like 14:00 still covers the whole day.
        /// </summary>
        public DateTime? ToDate
        {
            get
            {
                return new DateTime(
                    toDate?.Year ?? 1,
                    toDate?.Month ?? 1,
                    toDate?.Day ?? 1,
                    23, 59, 59);
            }
            // Reselecting the matching option can raise DateRangeChanged from the SelectedOption
            // setter, and it is raised again here, so one edit may notify listeners twice.
            set
            {
                if (SetProperty(ref toDate, value))
                {
                    // Buscar la opción que corresponda
                    ChangeToCustomRangeIfNecessary();

                    OnDateRangeChanged();
                }
            }
        }

        /// <summary>
        /// Truncated to midnight of the stored day; a null field reads as 1 January of year 1,
        /// equal to DateTime.MinValue.
        /// </summary>
        public DateTime? FromDate
        {
            get
            {
                return new DateTime(
                    fromDate?.Year ?? 1,
                    fromDate?.Month ?? 1,
                    fromDate?.Day ?? 1,
                    0, 0, 0);
            }
            set
            {
                if (SetProperty(ref fromDate, value))
                {
                    // Buscar la opción que corresponda
                    ChangeToCustomRangeIfNecessary();

                    OnDateRangeChanged();
                }
            }
        }

        public DateRangeViewModel SelectedOption
        {
            get => selectedOption;
            // For a preset, the bounds go to the backing fields rather than through FromDate and
            // ToDate, whose setters would call ChangeToCustomRangeIfNecessary and reselect from
            // inside this setter. Choosing Custom keeps the current dates, except that an unset
            // start becomes 1 January of this year. Null clears the filter but leaves the dates.
            set
            {
                if (SetProperty(ref selectedOption, value))
                {
                    if (value != null && !value.IsCustomRange)
                    {
                        fromDate = value.StartDate ?? DateTime.MinValue;
                        toDate = value.EndDate ?? DateTime.Today.AddDays(1);
                        OnPropertyChanged(nameof(FromDate));
                        OnPropertyChanged(nameof(ToDate));
                    }
                    if (value != null && value.IsCustomRange && fromDate == DateTime.MinValue)
                    {
                        fromDate = new DateTime(DateTime.Today.Year, 1, 1);
                        OnPropertyChanged(nameof(FromDate));
                    }
                    
                    OnPropertyChanged(nameof(HasFilter));
                    ClearFilterCommand.NotifyCanExecuteChanged();
                    OnPropertyChanged(nameof(Label));
                    OnDateRangeChanged();
                }
            }
        }

        public bool HasFilter => SelectedOption is not null;
        public bool CanClearFilterButton
        {
            get => canClearFilterButton;
            set
            {
                if (SetProperty(ref canClearFilterButton, value))
                    ClearFilterCommand.NotifyCanExecuteChanged();
            }
        }
        public bool ShowDatePickers
        {
            get => showDatePickers;
            set => SetProperty(ref showDatePickers, value);
        }

        /// <summary>
        /// Compares the normalised values and raises the event even for an invalid range, so
        /// listeners must check ErrorMessage themselves.
        /// </summary>
        private void OnDateRangeChanged()
        {
            // Validar internamente que las fechas sean correctas
            if (FromDate > ToDate)
            {
                ErrorMessage = "La fecha de inicio debe ser anterior a la fecha de fin.";
            }
            else
            {
                ErrorMessage = string.Empty;
            }

            DateRangeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A preset matches only on exact equality with the normalised FromDate and ToDate;
        /// otherwise the Custom option is chosen.
        /// </summary>
        private void ChangeToCustomRangeIfNecessary()
        {
            var option = Options
                .FirstOrDefault(x => x.StartDate == FromDate && x.EndDate == ToDate);
            if (option is null)
            {
                option = Options.FirstOrDefault(x => x.IsCustomRange);
            }
            SelectedOption = option;
        }

        public IRelayCommand ClearFilterCommand { get; }
        public IRelayCommand AcceptPopupCommand { get; }
        public IRelayCommand TogglePopupCommand { get; }

        private void TogglePopup()
        {
            IsPopupOpen = !IsPopupOpen;
        }

        /// <summary>
        /// SelectedOption null makes HasFilter false, so AddScope and Match stop filtering while
        /// the stored dates remain.
        /// </summary>
        private void ClearFilter()
        {
            IsPopupOpen = false;
            SelectedOption = null;
        }

        private void AcceptPopup()
        {
            IsPopupOpen = false;
        }

        /// <summary>
        /// Filters from midnight of FromDate to 23:59:59 of ToDate inclusive, and does so only when
        /// an option is selected.
        /// </summary>
        public void AddScope(Query query)
        {
            if (HasFilter)
            {
                query
                    .Where("Transactions.TransactionDate", ">=", FromDate)
                    .Where("Transactions.TransactionDate", "<=", ToDate);
            }
        }

        public void AddScope<TModel>(Velvelio.Database.Eloquent.ModelQuery<TModel> query)
            where TModel : Velvelio.Database.Eloquent.IModel
        {
            if (HasFilter)
            {
                query
                    .Where("Transactions.TransactionDate", ">=", FromDate)
                    .Where("Transactions.TransactionDate", "<=", ToDate);
            }
        }

        public bool Match(Transaction transaction)
        {
            if (HasFilter)
                return transaction.TransactionDate >= FromDate && transaction.TransactionDate <= ToDate;
            return true;
        }

        /// <summary>
        /// Writes the backing fields and raises each notification by hand, so neither setter runs
        /// and no preset is picked even when the dates match one. A null start means no lower
        /// bound. A null end becomes tomorrow, which ToDate reports as 23:59:59 tomorrow.
        /// DateRangeChanged fires once.
        /// </summary>
        public void SetCustomRange(DateTime? fromDate, DateTime? toDate)
        {
            selectedOption = Options.FirstOrDefault(x => x.IsCustomRange);
            this.fromDate = fromDate ?? DateTime.MinValue;
            this.toDate = toDate ?? DateTime.Today.AddDays(1);
            OnPropertyChanged(nameof(FromDate));
            OnPropertyChanged(nameof(ToDate));
            OnPropertyChanged(nameof(SelectedOption));
            OnPropertyChanged(nameof(HasFilter));
            ClearFilterCommand.NotifyCanExecuteChanged();
            OnDateRangeChanged();
        }
    }
}
