/*
 * Tests for the statistics screens and for the logger. Each theory runs once per engine listed in
 * TestDatabases.Engines and starts a fresh TestApp. It records transactions through
 * ReportData.Move, either between the register's cash account and the adjustments account or from
 * cash into expense accounts, then navigates to a stats view model and checks the points it
 * computed. The logger fact swaps the static Logger.Driver and restores it in a finally block, so
 * later tests still write through the driver they had before.
 */
using Velvelio.App.Logging;
using Velvelio.App.Models;
using Velvelio.App.Services.Graphs;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Main;
using Velvelio.App.ViewModels.Stats;
using Xunit;

namespace Velvelio.Tests.Reports
{
    public class StatsTests
    {
        /// <summary>
        /// Expected points: one for the account's creation at sum 0, then one per transaction in
        /// date order. The moves are +100 two days ago, -30 yesterday and +50 now, so the running
        /// sums are 0, 100, 70 and 120.
        /// </summary>
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AccountBalanceHasAPointPerMovementThatOpensItsTransaction(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var cash = CashRegister.GetCurrent().CashAccount;
            var adjustments = Account.GetAdjustmentsAccount();
            ReportData.Move(adjustments, cash, 100, date: DateTime.Now.AddDays(-2));
            var withdrawal = ReportData.Move(cash, adjustments, 30, date: DateTime.Now.AddDays(-1));
            ReportData.Move(adjustments, cash, 50);

            // The view opens with the register's cash account already selected, as the first
            // assertion checks.
            var stats = main.Navigate<StatsAccountBalanceViewModel>();

            Assert.Equal(cash.Id, stats.SelectedAccount.Model.Id);
            Assert.Equal(new[] { 0m, 100m, 70m, 120m }, stats.Points.Select(p => p.RunningSum));
            Assert.True(stats.Points[0].IsAccountCreation);
            // Index 2 is the third point, the -30 withdrawal, because index 0 is the creation
            // point.
            stats.SelectedPointIndex = 2;
            Assert.Equal(withdrawal.Id, stats.SelectedTransaction.Model.Id);
            Assert.Equal(-30m, stats.SelectedMovement.Model.Amount);
            // Opening the selected point navigates to a details tab for that point's transaction.
            stats.OpenCurrentPointCommand.Execute(null);
            Assert.Equal(withdrawal.Id, Assert.IsType<TransactionDetailsViewModel>(main.SelectedTab.Page).ViewModel.Model.Id);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ExpensesPerPeriodAndComparisonPlaceEachPaymentInItsInterval(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var cash = CashRegister.GetCurrent().CashAccount;
            var rent = Expense.CreateNewModel("Alquiler", "", "");
            var power = Expense.CreateNewModel("Luz", "", "");
            var today = DateTime.Today;
            // Going back by the day number gives the last day of the previous month at midnight,
            // and twelve hours are then added. For example, on 15 March this is the last day of
            // February at 12:00, which always falls inside the previous monthly interval.
            var lastMonth = today.AddDays(-today.Day).AddHours(12);
            ReportData.Move(cash, rent.Account, 100, TransactionType.ExpensePayment, DateTime.Now.AddMinutes(-1));
            ReportData.Move(cash, power.Account, 30, TransactionType.ExpensePayment, DateTime.Now.AddMinutes(-1));
            ReportData.Move(cash, rent.Account, 40, TransactionType.ExpensePayment, lastMonth);

            var stats = main.Navigate<StatsExpensesPerPeriodViewModel>();
            // The view starts with one interval, the current month, holding one point per day.
            var month = Assert.Single(stats.IntervalList);
            Assert.Equal(DateTime.DaysInMonth(today.Year, today.Month), month.Points.Count);
            // Points are zero-based by day, so today's payments sit at today.Day - 1 and add up to
            // 100 + 30 = 130 across both expense accounts.
            Assert.Equal(130m, month.Points[today.Day - 1].Amount);
            // Selecting an account limits the points to that account's payments, so only the 100
            // rent payment remains.
            stats.SelectedAccount = stats.AccountList.Single(a => a.Name == "Alquiler");
            Assert.Equal(100m, month.Points[today.Day - 1].Amount);

            // The added interval sits at index 1. Moving it back one cycle shows last month, where
            // the 40 rent payment falls.
            stats.AddIntervalCommand.Execute(null);
            var previous = stats.IntervalList[1];
            previous.PreviousCycleCommand.Execute(null);
            Assert.Equal(40m, previous.Points[lastMonth.Day - 1].Amount);
            // Two steps forward from last month reach next month, which has no payments.
            previous.NextCycleCommand.Execute(null);
            previous.NextCycleCommand.Execute(null);
            Assert.False(previous.HasDataToShow);
            // Reset brings the interval back to the current cycle, so its label matches the first
            // interval's.
            previous.ResetCycleCommand.Execute(null);
            Assert.Equal(month.Label, previous.Label);
            // Two more additions make four intervals, and the command then refuses another.
            // Removing one leaves three.
            stats.AddIntervalCommand.Execute(null);
            stats.AddIntervalCommand.Execute(null);
            Assert.False(stats.AddIntervalCommand.CanExecute(null));
            stats.RemoveIntervalCommand.Execute(previous);
            Assert.Equal(3, stats.IntervalList.Count);

            // Changing the period leaves a single interval. Weekly points are indexed by
            // DayOfWeek, where Sunday is 0, and the rent selection still applies.
            stats.SelectedPeriod = stats.PeriodsList.OfType<WeekPeriod>().Single();
            Assert.Equal(100m, Assert.Single(stats.IntervalList).Points[(int)today.DayOfWeek].Amount);
            stats.SelectedPeriod = stats.PeriodsList.OfType<YearPeriod>().Single();
            // A yearly interval has twelve points, indexed by month - 1.
            Assert.Equal((12, 100m), (stats.IntervalList[0].Points.Count, stats.IntervalList[0].Points[today.Month - 1].Amount));

            // The comparison is opened from the dashboard: one series per expense account.
            var dashboard = main.Navigate<DashboardViewModel>();
            dashboard.OpenExpensesComparisonCommand.Execute(null);
            var comparison = Assert.IsType<StatsExpensesComparisonViewModel>(main.SelectedTab.Page);
            // Each series is read at today's point: rent 100 and power 30, in that order.
            Assert.Equal(new[] { ("Alquiler", 100m), ("Luz", 30m) },
                comparison.AccountList.Select(a => (a.Account.Name, a.Points[today.Day - 1].Amount)));
            // In the previous cycle, rent shows its 40 on that month's day and power has nothing.
            comparison.PreviousCycleCommand.Execute(null);
            Assert.Equal(40m, comparison.AccountList[0].Points[lastMonth.Day - 1].Amount);
            Assert.Equal(0m, comparison.AccountList[1].Points.Sum(p => p.Amount));
            comparison.ResetCycleCommand.Execute(null);
            // The third period in the list gives each series twelve points.
            comparison.SelectedPeriod = comparison.PeriodsList[2];
            Assert.Equal(12, comparison.AccountList[0].Points.Count);
        }

        /// <summary>
        /// A payment made exactly at midnight on the first of the month counts in that month's
        /// first point and does not appear in the previous month.
        /// </summary>
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ExpensesPerPeriodPlacesAnExpenseAtMidnightInTheIntervalItStarts(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var rent = Expense.CreateNewModel("Alquiler", "", "");
            // Going back by today.Day - 1 days gives the first of the month at 00:00. For example,
            // on the 15th that is 14 days back.
            var firstOfMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            ReportData.Move(CashRegister.GetCurrent().CashAccount, rent.Account, 45, TransactionType.ExpensePayment, firstOfMonth);

            var month = Assert.Single(main.Navigate<StatsExpensesPerPeriodViewModel>().IntervalList);
            Assert.Equal(45m, month.Points[0].Amount);
            month.PreviousCycleCommand.Execute(null);
            Assert.Equal(0m, month.Points.Sum(p => p.Amount));
        }

        [Fact]
        public void LoggerWritesAtOrAboveTheMinimumLevelIntoTheLogsFolder()
        {
            // Each run uses its own temporary folder, named with a GUID in "N" format (32 hex
            // digits, no hyphens).
            var folder = Path.Combine(Path.GetTempPath(), $"velvelio-logs-{Guid.NewGuid():N}");
            // Driver is static and shared, so it is saved here and put back in the finally block.
            var previous = Logger.Driver;
            try
            {
                Logger.Driver = new LogDriver { Directory = folder, MinimumLogLevel = LogLevel.Info };
                // Debug is below the Info minimum, so it is not written, which leaves two lines in
                // the file.
                Logger.Debug("no se escribe");
                Logger.Info("conectado");
                Logger.Error(new InvalidOperationException("falló"));

                var lines = File.ReadAllLines(Path.Combine(folder, "log.txt"));
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("] INFO: conectado", lines[0]);
                // An exception is written as its full type name followed by its message.
                Assert.EndsWith("] ERROR: System.InvalidOperationException: falló", lines[1]);
            }
            finally
            {
                Logger.Driver = previous;
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
