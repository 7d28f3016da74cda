/*
 * Tests for client debts and deposits: their master lists with filters and search, their detail
 * views with editing, condonation and refund, their running-balance histories, and the totals in
 * the clients list. Each theory builds a Shop over a TestApp. Shop's Debt and Deposit create
 * records for its client, whose name the assertions show as Ana Gómez. The builders then add
 * records that have only a client name. The lists are read through a local Listed function that
 * sorts names, so the assertions do not depend on row order.
 */
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using Velvelio.App.ViewModels.Masters;
using Xunit;

namespace Velvelio.Tests.Sales
{
    public class ClientAccountsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DebtsAreFilteredEditedAndCondoned(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            // A 300 debt for the shop's client. walkIn is a debt that has a client name but no
            // client record.
            shop.Debt(300, "aa111aa");
            var walkIn = new DebtBuilder { Amount = 100, ClientName = "Pedro Ruiz" }.Create();
            var list = shop.Main.Navigate<DebtsMasterViewModel>(null, NavigationRoutingMode.NewTab);
            string Listed() => string.Join(",", list.ModelsList.Select(m => ((DebtViewModel)m).Client.Name).OrderBy(n => n));

            Assert.Equal("Ana Gómez,Pedro Ruiz", Listed());
            // The filter entry whose model is null stands for debts without a client record, which
            // leaves only the walk-in.
            list.ClientFilter.SelectedItem = list.ClientFilter.Items.Single(c => c.Value.Model == null);
            Assert.Equal("Pedro Ruiz", Listed());
            list.ClearFiltersCommand.Execute(null);
            // The search text "300" matches the debt's amount.
            list.SearchBar.SearchQuery = "300";
            Assert.Equal("Ana Gómez", Listed());
            list.SearchBar.SearchQuery = null;

            var details = shop.Main.Navigate<DebtDetailsViewModel>(walkIn, NavigationRoutingMode.NewTab);
            // Quick edit opens an edit form. On saving, the reference is stored in upper case
            // (bb222bb becomes BB222BB) and the transaction's description is rebuilt from the new
            // name and reference.
            details.QuickEditCommand.Execute(null);
            details.EditForm.ClientName = "Pedro Ruiz Díaz";
            details.EditForm.Reference = "bb222bb";
            details.EditForm.Notes = "Llamar el lunes";
            details.EditForm.SaveCommand.Execute(null);
            // The debt is reloaded from the database so the assertions read the saved values.
            walkIn = Debt.Find(walkIn.Id);
            Assert.Equal(("Pedro Ruiz Díaz", "BB222BB"), (walkIn.ClientName, walkIn.Reference));
            Assert.Equal(("Deuda de Pedro Ruiz Díaz (BB222BB)", "Llamar el lunes"), (walkIn.Transaction.Description, walkIn.Transaction.Notes));

            // Condoning opens a hub page with the unpaid 100 filled in.
            details.ViewModel.CondonateDebtCommand.Execute(null);
            var condonation = Assert.IsType<HubDebtCondonationViewModel>(shop.Main.SelectedTab.Page);
            Assert.Equal(100m, condonation.Amount);
            condonation.SaveCommand.Execute(null);

            // The details and the list hear of the condonation.
            Assert.Equal(new[] { (100m, 100m), (-100m, 0m) }, details.ViewModel.Logs.Select(l => (l.Amount, l.UnpaidAmount)).OrderByDescending(l => l.Amount));
            Assert.False(details.IsAvailable);
            // The default list shows open debts only. Switching the selector to closed shows only
            // the condoned one.
            Assert.Equal("Ana Gómez", Listed());
            list.OpenClosedSelector.IsClosed = true;
            Assert.Equal("Pedro Ruiz Díaz", Listed());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DepositsAreFilteredRefundedAndPrinted(string engine)
        {
            // QuestPDF needs a license type set before it builds a document, and the print at the
            // end of this test builds a PDF.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            // A 200 deposit that goes into the register's cash, as the cash balance of 0 after the
            // refund shows.
            var deposit = shop.Deposit(200);
            var bankAccount = Account.CreateAccount(AccountType.BankAccount, "Banco Nación");
            var bank = new Bank { Name = "Banco Nación", AccountId = bankAccount.Id };
            bank.Save();
            // A second deposit of 80, from a walk-in client, going to the bank's account.
            new DepositBuilder { Amount = 80, ClientName = "Pedro Ruiz", Bank = bank, Reference = "cc333cc" }.Create();
            var list = shop.Main.Navigate<DepositsMasterViewModel>(null, NavigationRoutingMode.NewTab);
            string Listed() => string.Join(",", list.ModelsList.Select(m => ((DepositViewModel)m).Client.Name).OrderBy(n => n));

            Assert.Equal("Ana Gómez,Pedro Ruiz", Listed());
            list.ClientFilter.SelectedItem = list.ClientFilter.Items.Single(c => c.Value.Id == shop.Client.Id);
            Assert.Equal("Ana Gómez", Listed());
            list.ClearFiltersCommand.Execute(null);
            // The destination filter narrows the list to deposits that went to the bank.
            list.DestinationFilter.SelectedItem = list.DestinationFilter.Items.Single(d => d.Value is Bank);
            Assert.Equal("Pedro Ruiz", Listed());
            list.ClearFiltersCommand.Execute(null);
            // The search matches a fragment of the reference.
            list.SearchBar.SearchQuery = "cc3";
            Assert.Equal("Pedro Ruiz", Listed());
            list.SearchBar.SearchQuery = "200";
            Assert.Equal("Ana Gómez", Listed());
            list.SearchBar.SearchQuery = null;
            // A range that ends yesterday excludes both deposits made today, so the list is empty.
            list.DateRangeFilter.SetCustomRange(DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-1));
            Assert.Equal("", Listed());
            list.ClearFiltersCommand.Execute(null);

            var details = shop.Main.Navigate<DepositDetailsViewModel>(deposit, NavigationRoutingMode.NewTab);
            details.DepositRefundCommand.Execute(null);
            var refund = Assert.IsType<HubDepositRefundViewModel>(shop.Main.SelectedTab.Page);
            // The refund is filled in with the deposit's available 200 and takes the money from
            // the register's cash account.
            Assert.Equal((200m, shop.Register.CashAccountId), (refund.Amount, refund.SourceAccount.Model.Id));
            refund.SaveCommand.Execute(null);

            // After the refund, the deposit has nothing available and the cash the deposit added
            // is gone.
            Assert.Equal((0m, 0m), (Deposit.Find(deposit.Id).AvailableAmount, shop.Balance(shop.Register.CashAccountId)));
            // The history has two rows: the deposit and its refund.
            Assert.Equal(2, details.ViewModel.Logs.Count);
            Assert.False(details.IsAvailable);
            Assert.Equal("Pedro Ruiz", Listed());
            list.OpenClosedSelector.IsClosed = true;
            Assert.Equal("Ana Gómez", Listed());

            // Printing goes to app.Printer, which records each document's bytes and file name. The
            // first four bytes "%PDF" are the header of a PDF file.
            list.PrintDepositsCommand.Execute(null);
            var (document, fileName) = Assert.Single(app.Printer.Printed);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(document, 0, 4));
            Assert.False(string.IsNullOrEmpty(fileName));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void HistoriesWithinOneSecondFollowTheirRunningBalance(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var debt = shop.Debt(5000);
            var deposit = shop.Deposit(10000);
            // Each pass pays 1000 of the debt with 1000 of the deposit in a sale and then cancels
            // that sale, adding rows to both histories.
            for (var i = 0; i < 2; i++)
            {
                var builder = new SaleBuilder { CashRegister = shop.Register, Client = shop.Client };
                builder.AddSaleLine(SaleLineInfo.ForDebtPayment(debt, 1000));
                builder.AddPayment(SalePaymentInfo.ForDeposit(deposit, 1000));
                new CancellationTransactionBuilder(transaction: builder.Create().Transaction).Create();
            }
            // MariaDB keeps whole seconds, so rows of one second tie on the date.
            Transaction.NewQuery().Update(new { TransactionDate = DateTime.Today });

            // Each row's balance is the one above it plus its amount.
            decimal balance = 0;
            // balance adds each row's amount as the assertion walks the rows, so every
            // UnpaidAmount must equal the sum of the amounts listed up to and including that row.
            Assert.All(shop.Main.Navigate<DebtDetailsViewModel>(debt).ViewModel.Logs, l => Assert.Equal(balance += l.Amount, l.UnpaidAmount));
            balance = 0;
            Assert.All(shop.Main.Navigate<DepositDetailsViewModel>(deposit).ViewModel.Logs, l => Assert.Equal(balance += l.Amount, l.AvailableAmount));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ClientsListShowsDebtAndDepositTotalsAndOpensDetails(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            shop.Debt(300);
            shop.Deposit(200);
            new DebtBuilder { Amount = 100, ClientName = "Pedro Ruiz" }.Create();
            // The walk-in client has a 100 debt and a 50 deposit and no client record, so the only
            // row in the list is the shop's client.
            new DepositBuilder { Amount = 50, ClientName = "Pedro Ruiz", CashRegister = shop.Register }.Create();

            var list = shop.Main.Navigate<ClientsMasterViewModel>();
            var ana = (ClientViewModel)Assert.Single(list.ModelsList);
            // Per client, the debt shows as positive and the deposit as negative, the opposite of
            // the signs the totals below use.
            Assert.Equal((300m, -200m), (ana.DebtsAmount, ana.DepositsAmount));
            // Account balances negated: debts show as negative, deposits as positive.
            Assert.Equal((-300m, 200m, -100m, 50m), (list.RegularClientsDebtsAmount, list.RegularClientsDepositsAmount, list.PassingClientDebtsAmount, list.PassingClientDepositsAmount));

            // Opening a client's details takes the model and opens a details tab for that client.
            list.OpenClientDetailsCommand.Execute(ana.Model);
            Assert.Equal(shop.Client.Id, Assert.IsType<ClientDetailsViewModel>(shop.Main.SelectedTab.Page).ViewModel.Model.Id);
        }
    }
}
