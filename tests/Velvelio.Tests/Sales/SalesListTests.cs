/*
 * Tests for searching and filtering the sales list, and for amount searches in the sales,
 * transactions and deposits lists. The first theory creates three sales: one with client,
 * competence and operation kind; one that is then cancelled; and one made by a cashier on a second
 * register for a walk-in client. The local helpers Listed, With and Search read the sorted
 * references and reset their criterion afterwards, so each check starts from an unfiltered list.
 */
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Masters;
using Xunit;

namespace Velvelio.Tests.Sales
{
    public class SalesListTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void SalesAreSearchedAndFilteredAndFiltersCleared(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var sold = shop.Sell(100, "AB111CD", client: shop.Client);
            sold.CompetenceId = shop.Competence.Id;
            sold.OperationKindId = shop.OperationKind.Id;
            sold.Save();
            var voided = shop.Sell(300, "CC333CC");
            // Cancelling adds a cancellation entry that shares the CC333CC reference. Both it and
            // the voided sale are hidden from the default list.
            new CancellationTransactionBuilder(null, voided.Transaction).Create();
            var admin = Auth.User();
            // The third sale is made while logged in as a cashier, so the user filter has a second
            // user to find. The admin is then logged back in before the list is opened.
            var other = app.LogIn(UserRole.Cashier);
            var builder = new SaleBuilder { CashRegister = CashRegister.CreateNewModel("Caja 2", 0), Reference = "ZZ999ZZ", ClientName = "Pedro Ruiz" };
            builder.AddSaleLine(SaleLineInfo.ForProduct(shop.Product, 150));
            builder.AddSaleLine(SaleLineInfo.ForProduct(shop.Product, 50));
            builder.AddPayment(SalePaymentInfo.ForCash(200));
            builder.Create();
            Auth.ForceLoginAs(admin);

            var list = shop.Main.Navigate<SalesMasterViewModel>();
            string Listed() => string.Join(",", list.ModelsList.Select(m => ((SaleViewModel)m).Reference).OrderBy(r => r));
            // With selects the one item that pick accepts, reads the list, then clears the
            // selection.
            string With<T>(PopupFilterViewModel<T> filter, Func<T, bool> pick)
            {
                filter.SelectedItem = filter.Items.Single(i => pick(i.Value));
                var listed = Listed();
                filter.SelectedItem = null;
                return listed;
            }

            Assert.Equal("AB111CD,ZZ999ZZ", Listed());
            Assert.Equal("ZZ999ZZ", Search("ped"));
            Assert.Equal("AB111CD", Search("ab1"));
            Assert.Equal("", Search("cc3"));
            // The search text "200" matches ZZ999ZZ through its total of 150 + 50.
            Assert.Equal("ZZ999ZZ", Search("200"));
            Assert.Equal("AB111CD", With(list.CompetenceFilter, _ => true));
            Assert.Equal("AB111CD", With(list.OperationKindFilter, _ => true));
            Assert.Equal("AB111CD", With(list.ClientFilter, c => c.Id == shop.Client.Id));
            // The client entry whose model is null stands for sales without a client record.
            Assert.Equal("ZZ999ZZ", With(list.ClientFilter, c => c.Model == null));
            Assert.Equal("ZZ999ZZ", With(list.CashRegisterFilter, r => r.Model.Name == "Caja 2"));
            Assert.Equal("AB111CD,ZZ999ZZ", With(list.WorkstationFilter, _ => true));
            Assert.Equal("ZZ999ZZ", With(list.UserFilter, u => u.Model.Id == other.Id));
            Assert.Equal("CC333CC", With(list.StatusFilter, o => o == StatusFilterViewModel.Option.OnlyVoided));
            Assert.Equal("CC333CC", With(list.StatusFilter, o => o == StatusFilterViewModel.Option.OnlyCancellation));
            // Show all lists both the voided sale and its cancellation, so CC333CC appears twice.
            Assert.Equal("AB111CD,CC333CC,CC333CC,ZZ999ZZ", With(list.StatusFilter, o => o == StatusFilterViewModel.Option.ShowAll));
            // A range that ends yesterday excludes every sale made today.
            list.DateRangeFilter.SetCustomRange(DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-1));
            Assert.Equal("", Listed());

            list.ClientFilter.SelectedItem = list.ClientFilter.Items.First();
            list.SearchBar.SearchQuery = "zz";
            Assert.True(list.HasAnyFilter);
            // Clearing resets the client filter, the search and the date range together, so both
            // default sales are listed again.
            list.ClearFiltersCommand.Execute(null);
            Assert.False(list.HasAnyFilter);
            Assert.Equal("AB111CD,ZZ999ZZ", Listed());

            // A local function may be called before its declaration, as the assertions above do.
            string Search(string text)
            {
                list.SearchBar.SearchQuery = text;
                var listed = Listed();
                list.SearchBar.SearchQuery = null;
                return listed;
            }
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AmountSearchesMatchComputedAmounts(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            // Total 200, lines 150 and 50, payments 120 and 80: 200 matches only the sale's total,
            // 120 only a movement of its transaction.
            var builder = new SaleBuilder { CashRegister = shop.Register, Reference = "AB111CD" };
            builder.AddSaleLine(SaleLineInfo.ForProduct(shop.Product, 150));
            builder.AddSaleLine(SaleLineInfo.ForProduct(shop.Product, 50));
            builder.AddPayment(SalePaymentInfo.ForCash(120));
            builder.AddPayment(SalePaymentInfo.ForPaymentMethod(shop.Card, 80));
            var sale = builder.Create();
            // 50 of a 200 deposit used.
            var deposit = shop.Deposit(200);
            Hub.HubSteps.Post(DateTime.Now, shop.Register.CashAccount, deposit.Account, 50);

            var sales = shop.Main.Navigate<SalesMasterViewModel>();
            sales.SearchBar.SearchQuery = "200";
            // The search text "200" finds the sale by its computed total.
            Assert.Equal(sale.Id, Assert.Single(sales.ModelsList).Model.Id);
            var transactions = shop.Main.Navigate<TransactionsMasterViewModel>();
            transactions.SearchBar.SearchQuery = "120";
            // The search text "120" finds the sale's transaction by the amount of one of its
            // movements.
            Assert.Equal(sale.TransactionId, Assert.Single(transactions.ModelsList).Model.Id);
            var deposits = shop.Main.Navigate<DepositsMasterViewModel>();
            deposits.SearchBar.SearchQuery = "50";
            // The search text "50" finds the deposit after 50 of it has been moved out.
            Assert.Equal(deposit.Id, Assert.Single(deposits.ModelsList).Model.Id);
        }
    }
}
