/*
 * Checks the business status cards and the expenses report. The first test sets up sales with card
 * payments and client debts, a bank adjustment and an expense paid from cash, reads each card,
 * refreshes after a further payment, and then checks that a cashier is refused. The second test
 * pays two expenses at different dates and compares the expenses list, the expenses card under
 * several date ranges, and the PDF it prints.
 */
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Main;
using Velvelio.App.ViewModels.Masters;
using Xunit;

namespace Velvelio.Tests.Reports
{
    public class BusinessStatusTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void CardsAddUpTheBusinessAndRefresh(string engine)
        {
            using var app = new TestApp();
            // The test starts as a supervisor because the page is refused to cashiers, as the end
            // of this test shows.
            var main = app.StartMain(engine, UserRole.Supervisor);
            var cashRegister = CashRegister.GetCurrent();
            var product = ReportData.NewProduct();
            var card = PaymentMethod.CreateNewModel("Tarjeta", 0);
            var bank = Account.CreateAccount(AccountType.BankAccount, "Banco Nación");
            new Bank { Name = bank.Name, AccountId = bank.Id }.Save();
            bank.CreateAdjustment(1000);
            var client = new Client { Name = "Juan Pérez" };
            client.Save();
            ReportData.NewSale(cashRegister, product, 60, card, 40, client, 70);
            ReportData.NewSale(cashRegister, product, 0, debt: 30);
            var rent = Expense.CreateNewModel("Alquiler", "", "");
            ReportData.Move(cashRegister.CashAccount, rent.Account, 20, TransactionType.ExpensePayment);

            var status = main.Navigate<BusinessStatusViewModel>();

            // The two outstanding debts, 70 and 30, add up to 100, listed with the larger debtor
            // first.
            Assert.Equal((100m, "2 deudas pendientes de pago"), (status.ClientsDebtsCard.Total, status.ClientsDebtsCard.Subtitle));
            Assert.Equal(new[] { ("Juan Pérez", 70m), ("Clientes de paso", 30m) },
                status.ClientsDebtsCard.MostDebtorsClientsList.Select(d => (d.Name, d.Amount)));
            Assert.Equal((40m, "2 transacciones hoy en caja"), (status.CashRegistersCard.Total, status.CashRegistersCard.Subtitle));
            Assert.Equal((1000m, "Total en banco"), (status.BanksCard.Total, status.BanksCard.Title));
            Assert.Equal(200m, status.SuppliersCard.Total);
            Assert.Equal(40m, status.PaymentMethodsCard.Total);
            Assert.Equal(20m, status.ExpensesCard.Total);

            ReportData.Move(cashRegister.CashAccount, rent.Account, 5, TransactionType.ExpensePayment);
            status.RefreshCommand.Execute(null);
            // Refresh picks up the extra 5 paid from cash: cash 40 - 5 = 35 and expenses 20 + 5 =
            // 25.
            Assert.Equal((35m, 25m), (status.CashRegistersCard.Total, status.ExpensesCard.Total));

            // Cashiers don't see the business status.
            app.LogIn(UserRole.Cashier);
            // After logging in again as a cashier, the same main view model throws on navigation.
            Assert.Throws<UnauthorizedException>(() => main.Navigate<BusinessStatusViewModel>());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ExpensesListCardAndPdfFollowTheDateRange(string engine)
        {
            // QuestPDF needs a licence type set before it generates documents, and the print
            // command below builds a PDF.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var cash = CashRegister.GetCurrent().CashAccount;
            var rent = Expense.CreateNewModel("Alquiler", "", "");
            var power = Expense.CreateNewModel("Luz", "", "");
            // The 300 is forty days old, so it falls outside both this month and the last seven
            // days.
            ReportData.Move(cash, rent.Account, 300, TransactionType.ExpensePayment, DateTime.Now.AddDays(-40));
            ReportData.Move(cash, rent.Account, 200, TransactionType.ExpensePayment);
            ReportData.Move(cash, power.Account, 50, TransactionType.ExpensePayment, DateTime.Now.AddMinutes(-1));

            // The list starts on this month; cleared, it adds up the whole history.
            var list = main.Navigate<ExpensesMasterViewModel>();
            Assert.Equal(new[] { ("Alquiler", 200m), ("Luz", 50m) },
                list.ModelsList.Select(e => (e.Model.Name, e.Model.Account.BalanceBetweenDates)));
            list.ClearFiltersCommand.Execute(null);
            Assert.Equal("Total gastos desde el inicio", list.CurrentBalanceHeader);
            // With the filters cleared, rent adds up both payments: 300 + 200 = 500.
            Assert.Equal(new[] { 500m, 50m }, list.ModelsList.Select(e => e.Model.Account.BalanceBetweenDates));

            var expenses = main.Navigate<BusinessStatusViewModel>().ExpensesCard;
            Assert.Equal(new[] { ("Alquiler", 200m), ("Luz", 50m) }, expenses.ExpensesList.Select(e => (e.Name, e.Amount)));
            expenses.DateRangeFilter.SelectedItem = expenses.DateRangeFilter.Items.First(i => i.Value == DateRangeViewModel.Yesterday);
            // No expense was paid yesterday, so the total is 0.
            Assert.Equal(("En el día de ayer", 0m), (expenses.Subtitle, expenses.Total));
            expenses.DateRangeFilter.SelectedItem = expenses.DateRangeFilter.Items.First(i => i.Value == DateRangeViewModel.Last7Days);
            // The last seven days hold the 200 and the 50, which make 250; the 300 from forty days
            // ago is left out.
            Assert.Equal(250m, expenses.Total);

            expenses.PrintExpensesCommand.Execute(null);
            // The printer records each printed document as its bytes and a file name; exactly one
            // is expected.
            var (pdf, fileName) = Assert.Single(app.Printer.Printed);
            // Every PDF file begins with the ASCII bytes "%PDF".
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            // The file name starts with the selected range's start date.
            Assert.StartsWith($"Reporte de gastos {DateRangeViewModel.Last7Days.StartDate:yyyy-MM-dd} a ", fileName);
        }
    }
}
