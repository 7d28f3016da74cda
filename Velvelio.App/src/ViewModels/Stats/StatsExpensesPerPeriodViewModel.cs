/*
 * Charts the expense totals of one expense account, or of all of them, per position of a period,
 * with up to four overlaid intervals that each step through their own cycle. Every
 * IntervalViewModel queries with its parent's current SelectedPeriod and SelectedAccount. Changing
 * the period discards all intervals and starts over with one, while changing the account
 * re-queries the existing ones. Intervals report new Points, which the parent turns into
 * HasDataToShow changes. An interval can only be added once both a period and an account are
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using SqlKata;
using SqlKata.Execution;
using FontAwesome.Sharp;
using Velvelio.App.Services.Graphs;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.ViewModels.Stats;

public class StatsExpensesPerPeriodViewModel : ObservableObject, INavigationPage
{
    public string Title => "Gastos por período";

    public IconChar Icon => IconChar.ChartBar;

    private Period selectedPeriod;
    public Period SelectedPeriod
    {
        get => selectedPeriod;
        set
        {
            // Every interval and its cycle offset is lost; AddInterval puts back one at cycle 0,
            // or none while no account is selected.
            if(value != null && SetProperty(ref selectedPeriod, value))
            {
                IntervalList.Clear();
                AddInterval();
                RefreshAll();
            }
        }
    }

    public IList<Period> PeriodsList { get; protected set; } = new List<Period>();
    
    /// <summary>
    /// Command to add interval at the list
    /// </summary>
    public IRelayCommand AddIntervalCommand { get; protected set; }

    /// <summary>
    /// Caps the chart at four intervals.
    /// </summary>
    public bool CanAddInterval => IntervalList.Count < 4;

    /// <summary>
    /// At least one interval always remains.
    /// </summary>
    public bool CanRemoveInterval => IntervalList.Count >= 2;
    
    public IRelayCommand<IntervalViewModel> RemoveIntervalCommand { get; protected set; }

    private AccountViewModel selectedAccount;
    public AccountViewModel SelectedAccount
    {
        get => selectedAccount;
        set
        {
            if (value != null
                && SetProperty(ref selectedAccount, value))
            {
                RefreshAll();
            }
        }
    }

    public IList<AccountViewModel> AccountList { get; protected set; } = new List<AccountViewModel>();

    public ObservableCollection<IntervalViewModel> IntervalList { get; protected set; } = new();

    public StatsExpensesPerPeriodViewModel()
    {
        // Both CanExecute checks read IntervalList.Count, so each add and remove must call
        // NotifyCanExecuteChanged.
        AddIntervalCommand = new RelayCommand(
            AddInterval,
            () => CanAddInterval
        );
        RemoveIntervalCommand = new RelayCommand<IntervalViewModel>(
            RemoveInterval,
            vm => CanRemoveInterval
        );
    }

    public string SelectedPointLabel { get; private set; }

    public Point SelectedPoint { get; private set; }

    public IntervalViewModel SelectedPointInterval { get; private set; }

    /// <param name="pointIndex"></param>
    public void SetSelectedPoint(
        IntervalViewModel interval,
        int pointIndex
    )
    {

        // A null interval or an index outside its Points clears the whole selection instead of
        // throwing.
        if(interval == null || pointIndex < 0 || pointIndex >= interval.Points.Count)
        {
            SelectedPointLabel = string.Empty;
            SelectedPointInterval = null;
            SelectedPoint = null;
        }
        else
        {
            SelectedPointLabel = SelectedPeriod.GetPointLabel(interval.CurrentInterval, pointIndex);
            SelectedPointInterval = interval;
            SelectedPoint = interval.Points[pointIndex];
        }

        // The three properties have plain setters, so their changes are raised together once all
        // are set.
        OnPropertyChanged(nameof(SelectedPointLabel));
        OnPropertyChanged(nameof(SelectedPointInterval));
        OnPropertyChanged(nameof(SelectedPoint));
    }

    private void RefreshAll()
    {
        // Each interval re-queries with its own cycle, so the offsets survive an account change.
        foreach(var interval in IntervalList)
        {
            interval.Refresh();
        }
    }

    private void AddInterval()
    {
        if (SelectedPeriod == null) return;
        if (SelectedAccount == null) return;

        // The constructor takes Count as Index before the Add, giving 0, 1, 2 and so on, and runs
        // its first query right away.
        var intervalViewModel = new IntervalViewModel(this);
        // Forwards Points changes so HasDataToShow can be re-raised.
        intervalViewModel.PropertyChanged += this.Interval_PropertyChanged;
        IntervalList.Add(intervalViewModel);

        OnPropertyChanged(nameof(HasDataToShow));

        RemoveIntervalCommand.NotifyCanExecuteChanged();
        AddIntervalCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CanAddInterval));
        OnPropertyChanged(nameof(CanRemoveInterval));
    }

    private void Interval_PropertyChanged(
        object sender,
        PropertyChangedEventArgs e
    )
    {
        // Refresh sets the interval's HasDataToShow before announcing Points, so the parent's
        // recomputed value is current.
        if(e.PropertyName == nameof(IntervalViewModel.Points))
        {
            OnPropertyChanged(nameof(HasDataToShow));
        }
    }

    public bool HasDataToShow => IntervalList.Any(vm => vm.HasDataToShow);

    public string[] GetAxisLabels()
    {
        var intervals = IntervalList.Select(i => i.CurrentInterval).ToList();
        return SelectedPeriod.GetAxisLabels(intervals);
    }

    /// <param name="interval"></param>
    private void RemoveInterval(IntervalViewModel interval)
    {
        // Index and Color of the remaining intervals are not recomputed; the next interval added
        // takes Index equal to the new Count, e.g. after removing index 0 of 0, 1, 2 it takes 2.
        if (interval == null) return;

        IntervalList.Remove(interval);
        OnPropertyChanged(nameof(HasDataToShow));

        RemoveIntervalCommand.NotifyCanExecuteChanged();
        AddIntervalCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CanAddInterval));
        OnPropertyChanged(nameof(CanRemoveInterval));
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        // Only accounts with the default permission level are listed
        bool IsGrantedAccount(AccountViewModel vm) => Services.Auth.User().GetPermissionLevel(vm.Model.Id) == AccountPermissionLevel.Default;

        // On the first visit the period is set before any account, so its setter's AddInterval
        // returns early; the interval list is rebuilt at the end.
        PeriodsList = [
            new MonthPeriod(),
            new WeekPeriod(),
            new YearPeriod(),
        ];

        SelectedPeriod = PeriodsList.First();

        // Get record from desired data
        AccountList = Model<Account>
            .Where("Type", AccountType.ExpensesAccount)
            .Get()
            .Select(a => new AccountViewModel(a))
            .Where(IsGrantedAccount)
            .Prepend(new AccountViewModel(null, "(Todas las cuentas de egreso)"))
            .ToList();

        // The prepended entry has a null Model and is selected first, which makes the queries
        // cover every expense-type account.
        SelectedAccount = AccountList
            .FirstOrDefault();

        // Resets Intervals
        IntervalList.Clear();
        // Runs after both selections are in place, so exactly one interval exists after
        // navigation.
        AddInterval();
    }

    public class IntervalViewModel : ObservableObject
    {
        private readonly StatsExpensesPerPeriodViewModel parent;
        /// <summary>
        /// Offset turned into dates by the parent's Period.GetInterval; 0 is the starting cycle.
        /// </summary>
        private int cycleIndex;

        public IRelayCommand NextCycleCommand { get; protected set; }
        public IRelayCommand PreviousCycleCommand { get; protected set; }
        public IRelayCommand ResetCycleCommand { get; protected set; }

        internal Interval CurrentInterval { get; set; }

        /// <summary>
        /// True when the query returned any row, before the gaps are filled with zero points.
        /// </summary>
        public bool HasDataToShow { get; private set; }
        public string Label
            => CurrentInterval?.Label ?? string.Empty;

        public int Index { get; }
        public string Color { get; }

        public IList<Point> Points { get; private set; } = Array.Empty<Point>();

        public IntervalViewModel(StatsExpensesPerPeriodViewModel parent)
        {
            this.parent = parent;
            Index = parent.IntervalList.Count();
            Color = SeriesColors.GetColor(Index);

            NextCycleCommand = new RelayCommand(() =>
            {
                CycleIndex++;
            });
            PreviousCycleCommand = new RelayCommand(() =>
            {
                CycleIndex--;
            });
            ResetCycleCommand = new RelayCommand(() =>
            {
                CycleIndex = 0;
            });

            // Needs the parent's SelectedPeriod to be set, which AddInterval checks before
            // constructing.
            Refresh();
        }

        public int CycleIndex {
            get => cycleIndex; 
            protected set {
                if(SetProperty(ref cycleIndex, value))
                {
                    Refresh();
                }
            }
        }

        public void Refresh()
        {
            var viewModel = parent;

            Account account = viewModel.SelectedAccount?.Model;
            CurrentInterval = viewModel.SelectedPeriod.GetInterval(CycleIndex);

            // SqlKata's When applies its callback only when the condition holds, so account.Id is
            // not read for the all-accounts entry; that entry instead joins Accounts and keeps
            // expense-type accounts only. Both branches then share the half-open date range from
            // StartDate to EndDate.
            var query = DB.Connection()
                .Query("Movements")
                    .When(
                        account == null,
                        q =>
                            q.Join(nameof(Account) + "s", $"{nameof(Movement)}s.AccountId", $"{nameof(Account)}s.Id")
                                .Where($"{nameof(Account)}s.Type", AccountType.ExpensesAccount)

                    )
                    .When(
                        account != null,
                        q =>
                            q.Where($"Movements.{nameof(Account)}Id", "=", account.Id)

                    )
                    .Join(nameof(Transaction) + "s", nameof(Transaction) + "s.Id", $"{nameof(Movement)}s.{nameof(Transaction)}Id")
                    .Where($"{nameof(Transaction)}s.TransactionDate", ">=", CurrentInterval.StartDate)
                    .Where($"{nameof(Transaction)}s.TransactionDate", "<", CurrentInterval.EndDate)
                    .SelectRaw("SUM(Movements.Amount) AS Amount")
                    .SelectRaw("COUNT(Movements.Amount) AS Count")
                    ;
            // The period's filter is added last; the rows it yields are matched to positions by
            // their Position value.
            parent.SelectedPeriod.AddFilter(query);
            var pointList = query.Get<Point>().ToList();

            HasDataToShow = pointList.Count > 0;
            Points = EnsureAllPositionsExists(pointList, CurrentInterval.NumberOfPoints);

            // Label derives from CurrentInterval, which was just replaced.
            OnPropertyChanged(nameof(Label));
            OnPropertyChanged(nameof(Points));
        }

        /// <param name="points">the list of points match to our database</param>
        /// <param name="requiredNumberOfPoints">Tthe total number or points defined at the interval</param>
        protected static IList<Point> EnsureAllPositionsExists(
            IList<Point> points, 
            int requiredNumberOfPoints
        )
        {
            // With no rows, returns a zero point for each position.
            if(points.Count == 0)
            {
                return Enumerable.Range(0, requiredNumberOfPoints)
                    .Select(i => new Point() { Position = i })
                    .ToList();
            }
            // A full count is returned as is, relying on the rows already covering positions 0 to
            // N-1 in order.
            if (points.Count == requiredNumberOfPoints)
            {
                return points;
            }

            // A duplicate Position throws here. E.g. with 7 positions and rows at 1 and 4, the
            // output has 7 points with zeros at 0, 2, 3, 5 and 6.
            Dictionary<int, Point> pointsMap = points.ToDictionary(p => p.Position);
            List<Point> output = new List<Point>(requiredNumberOfPoints);
            for (int i = 0; i < requiredNumberOfPoints; i++)
            {
                if(!pointsMap.TryGetValue(i, out Point point))
                {
                    point = new Point()
                    {
                        Position = i,
                        Amount = 0
                    };
                }

                output.Add(point);
            }

            return output;
        }
    }
}
