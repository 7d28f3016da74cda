/*
 * Compares expense accounts over one interval of a chosen period, with one series of per-position
 * totals per account. Choosing a period resets the cycle offset to 0 and rebuilds; the cycle
 * commands change CycleIndex, whose setter also rebuilds. RefreshAll asks the period for the
 * interval at the current cycle and runs one query per visible account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontAwesome.Sharp;
using Velvelio.App.Services.Graphs;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.Navigation;
using Velvelio.Database.Eloquent;
using Velvelio.Database;
using Velvelio.App.Models;
using SqlKata;
using SqlKata.Execution;

namespace Velvelio.App.ViewModels.Stats;

public class StatsExpensesComparisonViewModel : ObservableObject, INavigationPage
{
    public string Title => "Comparativa de gastos";

    public IconChar Icon => IconChar.ChartBar;

    public IList<AccountItem> AccountList { get; protected set; } = new List<AccountItem>();

    private Period selectedPeriod;
    public Period SelectedPeriod
    {
        get => selectedPeriod;
        set
        {
            if (value != null && SetProperty(ref selectedPeriod, value))
            {
                // Writes the field, not the property, so only one rebuild runs and no CycleIndex
                // change is raised from here.
                cycleIndex = 0;
                RefreshAll();
            }
        }
    }
    public IList<Period> PeriodsList { get; protected set; } = new List<Period>();

    public IRelayCommand NextCycleCommand { get; protected set; }
    public IRelayCommand PreviousCycleCommand { get; protected set; }
    public IRelayCommand ResetCycleCommand { get; protected set; }

    private int cycleIndex;
    public int CycleIndex
    {
        get => cycleIndex; 
        protected set {
            if(SetProperty(ref cycleIndex, value))
            {
                RefreshAll();
            }
        }
    }

    public StatsExpensesComparisonViewModel()
    {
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
    }

    public string SelectedPointLabel { get; private set; }

    public Point SelectedPoint { get; private set; }

    public void OnNavigatedTo(NavigationEvent e)
    {
        PeriodsList = new List<Period>
        {
            new MonthPeriod(),
            new WeekPeriod(),
            new YearPeriod(),
        };

        // Selecting the first period is what triggers the initial load; no separate refresh is
        // called.
        SelectedPeriod = PeriodsList.First();
    }

    /// <summary>
    /// One series per expense account the user may see in full, over the interval of the selected
    /// period at the current cycle.
    /// </summary>
    private void RefreshAll()
    {
        var interval = SelectedPeriod.GetInterval(CycleIndex);

        // Only expense accounts at the Default permission level are kept; the index, and so the
        // color, is the position after that filtering.
        AccountList = Model<Account>
            .Where("Type", AccountType.ExpensesAccount)
            .Get()
            .Where(a => Services.Auth.User().GetPermissionLevel(a.Id) == Services.AccountPermissionLevel.Default)
            .Select((account, index) => new AccountItem(index, account, GetPoints(account, interval)))
            .ToList();
        // AccountList's setter raises nothing, so the change is announced here.
        OnPropertyChanged(nameof(AccountList));
    }

    /// <summary>
    /// The account's movements summed per position of the interval, zero where there are none.
    /// </summary>
    private IReadOnlyList<Point> GetPoints(Account account, Interval interval)
    {
        // The interval is half-open: StartDate inclusive, EndDate exclusive.
        var query = DB.Connection()
            .Query("Movements")
            .Join("Transactions", "Transactions.Id", "Movements.TransactionId")
            .Where("Movements.AccountId", account.Id)
            .Where("Transactions.TransactionDate", ">=", interval.StartDate)
            .Where("Transactions.TransactionDate", "<", interval.EndDate)
            .SelectRaw("SUM(Movements.Amount) AS Amount")
            .SelectRaw("COUNT(Movements.Amount) AS Count");
        SelectedPeriod.AddFilter(query);
        // Rows are keyed by the Position the period's filter produces; a duplicate Position makes
        // ToDictionary throw.
        var points = query.Get<Point>().ToDictionary(p => p.Position);

        // Fills gaps with zero points: with 12 positions and rows at 0 and 5, ten empty points are
        // added; rows outside 0 to NumberOfPoints-1 are dropped.
        return Enumerable.Range(0, interval.NumberOfPoints)
            .Select(i => points.GetValueOrDefault(i) ?? new Point { Position = i })
            .ToList();
    }

    public class AccountItem : ObservableObject
    {
        public AccountViewModel Account { get; private set; }

        /// <summary>
        /// Series start visible; the setter only notifies and leaves the data untouched.
        /// </summary>
        private bool isVisible = true;
        public bool IsVisible {
            get => isVisible; 
            set => SetProperty(ref isVisible, value);
        } 
        public IReadOnlyList<Point> Points { get; private set; }

        public string Color { get; private set; }
        public int Index { get; }

        public AccountItem(int index, Account account, IReadOnlyList<Point> points)
        {
            Index = index;
            Color = SeriesColors.GetColor(index);

            Account = new AccountViewModel(account);

            Points = points;
        }
    }

}
