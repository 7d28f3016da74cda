/*
 * Checks the transactions list, the movements list and an account's ledger against one set of
 * transactions from MakeTransactions. That set holds an old cash extraction, a transfer by the
 * current user, one by another user at another workstation, and a voided transfer with its
 * cancellation. Each test navigates to a master view model, sets a search query, a filter or a
 * date range, and compares the listed ids or amounts. A further test posts around last week's
 * edges to check the LastWeek range. Each test runs once per engine.
 */
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Masters;
using Xunit;

namespace Velvelio.Tests.Hub
{
    public class TransactionListsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void TransactionsListSearchAndFilters(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var (caja, banco, old, mine, theirs, voided, cancellation) = MakeTransactions(app);
            var otherUser = theirs.User;

            var list = app.Main.Navigate<TransactionsMasterViewModel>();
            IEnumerable<long> Listed() => list.ModelsList.Select(m => m.Model.Id).Order();
            // By default only three transactions are listed: the voided one and its cancellation
            // are hidden.
            Assert.Equal(new[] { old.Id, mine.Id, theirs.Id }, Listed());

            list.SearchBar.SearchQuery = "semanal";
            // "semanal" appears only in the old extraction's description.
            Assert.Equal(new[] { old.Id }, Listed());
            list.SearchBar.SearchQuery = "250";
            // Only the user's own transfer is for 250, and its description does not contain that
            // text.
            Assert.Equal(new[] { mine.Id }, Listed());
            // Voided transactions and their cancellations stay out of a search too.
            list.SearchBar.SearchQuery = "carga";
            Assert.Empty(Listed());

            // Filters are cleared before each one, so each assertion tests a single filter on its
            // own.
            list.ClearFiltersCommand.Execute(null);
            list.UserFilter.SelectedItem = list.UserFilter.Items.Single(i => i.Value.Model.Id == theirs.UserId);
            Assert.Equal(new[] { theirs.Id }, Listed());
            list.ClearFiltersCommand.Execute(null);
            list.WorkstationFilter.SelectedItem = list.WorkstationFilter.Items.Single(i => i.Value.Model.Id == theirs.WorkstationId);
            Assert.Equal(new[] { theirs.Id }, Listed());
            list.ClearFiltersCommand.Execute(null);
            list.TypeFilter.SelectedItem = list.TypeFilter.Items.Single(i => i.Value.Type == TransactionType.CashExtraction);
            Assert.Equal(new[] { old.Id }, Listed());
            list.ClearFiltersCommand.Execute(null);
            // The status filter is the one way to list the voided transaction or, with the other
            // option, its cancellation.
            list.StatusFilter.SelectedItem = list.StatusFilter.Items.Single(i => i.Value == StatusFilterViewModel.Option.OnlyVoided);
            Assert.Equal(new[] { voided.Id }, Listed());
            list.StatusFilter.SelectedItem = list.StatusFilter.Items.Single(i => i.Value == StatusFilterViewModel.Option.OnlyCancellation);
            Assert.Equal(new[] { cancellation.Id }, Listed());
            list.ClearFiltersCommand.Execute(null);
            // The old extraction is dated at noon ten days ago, inside a range from eleven to nine
            // days back, while the rest are from today.
            list.DateRangeFilter.SetCustomRange(DateTime.Today.AddDays(-11), DateTime.Today.AddDays(-9));
            Assert.Equal(new[] { old.Id }, Listed());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void MovementsListByDateAndAccountLedgerWithRunningBalanceAndFilteredSum(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var (caja, banco, old, _, _, _, _) = MakeTransactions(app);

            var movements = app.Main.Navigate<MovementsMasterViewModel>();
            // Five transactions with two movements each give 10. This includes the voided one and
            // its cancellation, which this list does not hide.
            Assert.Equal(10, movements.ModelsList.Count);
            movements.DateRangeFilter.SetCustomRange(DateTime.Today.AddDays(-11), DateTime.Today.AddDays(-9));
            Assert.Equal(old.Movements.Select(m => m.Id).Order(), movements.ModelsList.Select(m => m.Model.Id).Order());

            // Newest first, each with the balance right after it.
            var ledger = app.Main.Navigate<AccountTransactionsMasterViewModel>(banco.Account);
            // Traced oldest first: +100 gives 100, the 250 transfer out gives -150, +30 gives
            // -120, the voided +45 gives -75, and its cancellation of -45 gives -120 again.
            Assert.Equal(new[] { (-45m, -120m), (45m, -75m), (30m, -120m), (-250m, -150m), (100m, 100m) },
                ledger.MovementsViewModels.Select(m => (m.Amount, m.Balance)));
            // The sum text stays empty while no date range is set.
            Assert.Equal("", ledger.FilteredBalanceText);

            // Yesterday through today holds the four recent movements: -250 + 30 + 45 - 45 = -220.
            ledger.DateRangeFilter.SetCustomRange(DateTime.Today.AddDays(-1), DateTime.Today);
            Assert.Equal(4, ledger.MovementsViewModels.Count());
            Assert.Equal($"Sumatoria: {-220m:C}", ledger.FilteredBalanceText);

            // A payment added while the ledger is open shows on refresh, with the balances moved on.
            HubSteps.Post(DateTime.Now, banco.Account, caja.CashAccount, 5);
            ledger.RefreshListCommand.Execute(null);
            // The new 5 paid out of the bank comes first, with -120 - 5 = -125. The previous
            // newest row keeps its -120.
            Assert.Equal(new[] { (-5m, -125m), (-45m, -120m) }, ledger.MovementsViewModels.Take(2).Select(m => (m.Amount, m.Balance)));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void LastWeekRunsFromMondayToSunday(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First().CashAccount;
            var banco = HubSteps.NewBank(app, "Banco A", 0).Account;
            // Seven to thirteen days back is seven consecutive days, so exactly one of them is a
            // Monday, and it is the Monday of last week whatever today is.
            var monday = Enumerable.Range(7, 7).Select(d => DateTime.Today.AddDays(-d)).First(d => d.DayOfWeek == DayOfWeek.Monday);
            // One second before Monday, Monday at midnight, the last second of Sunday and the next
            // Monday at midnight. Only the middle two should fall inside last week.
            var ids = new[] { monday.AddSeconds(-1), monday, monday.AddDays(7).AddSeconds(-1), monday.AddDays(7) }
                .Select(date => HubSteps.Post(date, caja, banco, 10).Id).ToArray();

            var list = app.Main.Navigate<TransactionsMasterViewModel>();
            list.DateRangeFilter.SelectedOption = DateRangeViewModel.LastWeek;
            Assert.Equal(new[] { ids[1], ids[2] }, list.ModelsList.Select(m => m.Model.Id).Order());
        }

        /// <summary>
        /// A cash extraction ten days ago, a transfer of the user's own, one by another user at
        /// another workstation, and a voided one with its cancellation.
        /// </summary>
        private static (CashRegister, Bank, Transaction, Transaction, Transaction, Transaction, Transaction) MakeTransactions(TestApp app)
        {
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var banco = HubSteps.NewBank(app, "Banco A", 0);
            // A second user, so that the user filter has someone other than the logged-in user to
            // pick.
            var beto = new User { Name = "Beto", Password = Auth.Hash("secreto123"), Role = UserRole.Cashier };
            beto.Save();
            var puesto = new Workstation { Name = "Puesto 2", HostName = "pc2", DeviceId = "pc2" };
            puesto.Save();

            var old = HubSteps.Post(DateTime.Today.AddDays(-10).AddHours(12), caja.CashAccount, banco.Account, 100, "Retiro semanal", TransactionType.CashExtraction);
            var mine = HubSteps.Post(DateTime.Now, banco.Account, caja.CashAccount, 250, "Reintegro de caja");
            // No date is set here, and this is the one transaction given another user and
            // workstation.
            var theirs = new TransactionBuilder { Description = "Cambio", User = beto, Workstation = puesto }
                .AddMovement(caja.CashAccount, -30).AddMovement(banco.Account, 30).Create();
            var voided = HubSteps.Post(DateTime.Now, caja.CashAccount, banco.Account, 45, "Error de carga");
            // The cancellation reverses the voided transfer: -45 to the bank and +45 back to cash.
            var cancellation = new CancellationTransactionBuilder(null, voided).Create();
            // The voided transaction is read again with Find after the cancellation is created,
            // instead of returning the instance built before it.
            return (caja, banco, old, mine, theirs, Transaction.Find(voided.Id), cancellation);
        }
    }
}
