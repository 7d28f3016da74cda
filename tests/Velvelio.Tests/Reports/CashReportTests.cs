/*
 * Tests the cash register report pages on each database engine. They cover the totals of the
 * current period grouped by payment, supplier and other movements, and the three-step closure with
 * its saved records. They also cover the refusals when movements changed, when the period was
 * already closed, or when a movement is backdated into it. Data is made with ReportData and the
 * program's builders. The tests then read CashRegisterDetailsViewModel and the pages it opens, and
 * check amounts, counts and the messages of VelvelioException.
 */
using CommunityToolkit.Mvvm.Messaging;
using SqlKata.Execution;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.CashReport;
using Velvelio.App.ViewModels.CashReport.Closure;
using Velvelio.App.ViewModels.CashReport.Data;
using Velvelio.App.ViewModels.CashReport.Sales;
using Velvelio.App.ViewModels.Masters;
using Velvelio.Database;
using Xunit;

namespace Velvelio.Tests.Reports
{
    public class CashReportTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void CurrentPeriodGroupsSalesByPaymentAndSupplierAndOtherMovements(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var cashRegister = CashRegister.GetCurrent();
            var product = ReportData.NewProduct();
            var card = PaymentMethod.CreateNewModel("Tarjeta", 0);
            // Starting data: a 500 adjustment, one sale of 100 paid 60 cash and 40 by card, and
            // one sale of 25 paid in cash.
            cashRegister.CashAccount.CreateAdjustment(500);
            ReportData.NewSale(cashRegister, product, 60, card, 40);
            ReportData.NewSale(cashRegister, product, 25);

            var details = main.Navigate<CashRegisterDetailsViewModel>();

            Assert.Equal(cashRegister.Name, details.Title);
            // Cash is 60 + 25 = 85 and the card is 40. The groups are listed in this order.
            Assert.Equal(new[] { (PaymentGroupType.Cash, 85m), (PaymentGroupType.PaymentMethod, 40m) },
                details.PaymentsFilterViewModel.OptionsList.Select(t => (t.Type, t.Amount)));
            var supplierTab = Assert.Single(details.ProductsFilterViewModel.SuppliersList);
            // The supplier tab holds both sales: 100 + 25 = 125 from 2 sales.
            Assert.Equal((125m, 2), (supplierTab.Amount, supplierTab.Count));
            var otherTab = Assert.Single(details.OtherMovementsFilterViewModel.OptionsList);
            Assert.Equal(500m, otherTab.Amount);
            // Cash from sales is 85 and from other movements 500, so the total cash is 585. The
            // card payment is not counted as cash.
            Assert.Equal((85m, 500m, 585m, 2), (details.SalesCashAmount, details.OtherCashAmount, details.TotalCashAmount, details.SalesCount));
            Assert.True(details.ShowCashClosureTabCommand.CanExecute(null));

            // Each tab filters its own lines: the search matches amounts or descriptions.
            var cashTab = details.PaymentsFilterViewModel.OptionsList[0];
            // A tab is chosen in two steps: first its filter, then the tab inside that filter.
            details.SelectFilterCommand.Execute(details.PaymentsFilterViewModel);
            details.PaymentsFilterViewModel.SelectTabCommand.Execute(cashTab);
            Assert.Same(cashTab, details.CurrentTab);
            Assert.Equal(2, cashTab.LinesList.Count);
            cashTab.Filters.SearchBar.SearchQuery = "100";
            // The search "100" keeps only the 60 cash payment of the 100 sale and drops the 25
            // sale.
            Assert.Equal(60m, Assert.Single(cashTab.LinesList).Amount);
            cashTab.Filters.ClearFiltersCommand.Execute(null);
            Assert.Equal(2, cashTab.LinesList.Count);
            otherTab.OnTabSelected();
            // No other-movement line matches this text, because the adjustment is the only line.
            otherTab.Filters.SearchBar.SearchQuery = "trámite";
            Assert.Empty(otherTab.LinesList);

            // The overview adds every register up.
            var other = CashRegister.CreateNewModel("Caja 2", 0);
            // The second register has a 15 cash sale, so sales cash is 85 + 15 = 100 and the total
            // is 585 + 15 = 600.
            ReportData.NewSale(other, product, 15);
            var overview = main.Navigate<CashRegistersOverviewViewModel>();
            Assert.Equal((100m, 600m), (overview.SalesCashAmount, overview.TotalCashAmount));

            // Grouped by competence, a refresh keeps the group that was open.
            foreach (var name in new[] { "Registro 1", "Registro 2" })
            {
                var competence = new Competence { Name = name };
                competence.Save();
                var builder = new SaleBuilder { CashRegister = cashRegister, Reference = "CD456", Competence = competence };
                builder.AddSaleLine(SaleLineInfo.ForProduct(product, 10));
                builder.AddPayment(SalePaymentInfo.ForCash(10));
                builder.Create();
            }
            var suppliers = details.ProductsFilterViewModel;
            // The grouping takes effect only after a refresh, which rebuilds the supplier tabs per
            // competence.
            suppliers.GroupByCompetence = true;
            details.RefreshCommand.Execute(null);
            details.SelectFilterCommand.Execute(suppliers);
            suppliers.SelectTabCommand.Execute(suppliers.SuppliersList.Single(t => t.CompetenceName == "Registro 2"));
            details.RefreshCommand.Execute(null);
            // The check is by competence name, not by tab instance, because the refresh builds the
            // list again.
            Assert.Equal("Registro 2", Assert.IsType<SuppliersTabViewModel>(details.CurrentTab).CompetenceName);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ClosingCountsSplitsAndSavesThenRefusesBackdating(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var cashRegister = CashRegister.GetCurrent();
            // A register in use for a while: the closure's period starts at its creation.
            DB.Connection().Query("CashRegisters").Where("Id", cashRegister.Id).Update(new { CreatedAt = DateTime.Now.AddDays(-1) });
            // Same starting figures as the first test, plus a bank for the deposit step: the
            // expected cash is 585.
            var product = ReportData.NewProduct();
            var card = PaymentMethod.CreateNewModel("Tarjeta", 0);
            var bank = Account.CreateAccount(AccountType.BankAccount, "Banco Nación");
            new Bank { Name = bank.Name, AccountId = bank.Id }.Save();
            cashRegister.CashAccount.CreateAdjustment(500);
            ReportData.NewSale(cashRegister, product, 60, card, 40);
            var sale = ReportData.NewSale(cashRegister, product, 25);
            var details = main.Navigate<CashRegisterDetailsViewModel>();

            details.ShowCashClosureTabCommand.Execute(null);
            var tab = Assert.IsType<CashCloseTabViewModel>(details.CurrentTab);
            // A count of 575 against the expected 585 gives 575 - 585 = -10.
            tab.StepA.CurrentAmount = 575;
            Assert.Equal(-10m, tab.StepA.DifferenceAmount);
            tab.StepsList.NextStepCommand.Execute(null);
            Assert.Same(tab.StepB, tab.StepsList.CurrentStep);
            // Keeping 100 for the next opening leaves 575 - 100 = 475, deposited in one line to
            // the only bank.
            tab.StepB.OpeningAmount = 100;
            Assert.Equal(475m, Assert.Single(tab.StepB.DepositsList).Amount);
            tab.StepsList.NextStepCommand.Execute(null);
            tab.StepC.Notes = "Faltaron diez";
            // Step C shows the 475 extraction as -475, and the difference is still -10.
            Assert.Equal((-475m, -10m), (tab.StepC.ExtractionsAmount, tab.StepC.DifferenceAmount));
            // Advancing past the third step saves the closure and opens the success tab.
            tab.StepsList.NextStepCommand.Execute(null);

            var success = Assert.IsType<CashCloseSuccessTabViewModel>(details.CurrentTab);
            var closure = CashClosure.Find(success.CashClosure.Id);
            // The period starts from 0 and ends at the expected 585, not the counted 575. The
            // closure keeps the 100 opening and the notes.
            Assert.Equal((0m, 585m, 100m, "Faltaron diez"),
                (closure.StartingCashAmount, closure.EndingCashAmount, closure.NextOpeningCashAmount, closure.Notes));
            Assert.Equal(TransactionType.CashDifferences, closure.DifferenceTransaction.Type);
            // Cash is 585 - 10 - 475 = 100. The bank holds 475 and the cash-differences account
            // took the 10.
            Assert.Equal((100m, 475m, 10m), (cashRegister.CashAccount.GetCurrentBalance(), bank.GetCurrentBalance(),
                Account.GetCashDifferencesAccount().GetCurrentBalance()));
            // Six movements of the period, plus those of the difference and the extraction.
            Assert.Equal(10, DB.Connection().Query("CashClosureMovement").Where("CashClosureId", closure.Id).Count<int>());
            // Right after closing, the register cannot close again, and the new period opens with
            // the 100 that was kept.
            Assert.False(details.CanCloseCashRegister);
            Assert.Equal(100m, details.StartingCashAmount);

            success.OpenCashClosureCommand.Execute(null);
            var closed = Assert.IsType<CashClosureDetailsViewModel>(main.SelectedTab.Page);
            // Other cash is 500 - 475 = 25, and the total is 85 + 25 - 10 = 100.
            Assert.Equal((85m, 25m, -10m, 100m),
                (closed.SalesCashAmount, closed.OtherCashAmount, closed.DifferencesCashAmount, closed.TotalCashAmount));
            Assert.Equal(2, closed.PaymentsFilterViewModel.OptionsList.Count);
            var list = main.Navigate<CashClosuresMasterViewModel>();
            Assert.Equal(closure.Id, Assert.Single(list.ModelsList).Model.Id);

            // A 5 move dated one minute before the closure's end falls inside the closed period
            // and is refused.
            var e = Assert.ThrowsAny<VelvelioException>(() => ReportData.Move(cashRegister.CashAccount, bank, 5,
                date: closure.EndingDate.AddMinutes(-1)));
            Assert.Contains("una caja que ya fue cerrada", e.GetUserFriendlyMessage());

            // A sale of the closed period voided now is an amendment in the new one.
            Thread.Sleep(1100); // past the closure's last second, which MariaDB keeps whole
            // Voiding the 25 cash sale from the closed period.
            new CancellationTransactionBuilder(null, sale.Transaction).Create();
            details.RefreshCommand.Execute(null);
            Assert.Equal(PaymentGroupType.Ammendment, Assert.Single(details.PaymentsFilterViewModel.OptionsList).Type);
            // The new period has no sales, only the -25 amendment, so its total is 100 - 25 = 75.
            Assert.Equal((0m, -25m, 75m), (details.SalesCashAmount, details.AmendedCashAmount, details.TotalCashAmount));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ClosingIsRefusedWhenMovementsChangedOrAnotherClosureWasMade(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var cashRegister = CashRegister.GetCurrent();
            var product = ReportData.NewProduct();
            ReportData.NewSale(cashRegister, product, 30);
            var details = main.Navigate<CashRegisterDetailsViewModel>();
            details.ShowCashClosureTabCommand.Execute(null);
            var tab = (CashCloseTabViewModel)details.CurrentTab;
            // With only a 30 sale and no other data, one step forward already reaches step C.
            tab.StepsList.NextStepCommand.Execute(null);
            Assert.Same(tab.StepC, tab.StepsList.CurrentStep);

            // A movement dated inside the period shown, booked after the report was read.
            ReportData.Move(Account.GetAdjustmentsAccount(), cashRegister.CashAccount, 20, date: DateTime.Now.AddMinutes(-1));
            // The save compares the movements the report read with those in the database, and
            // refuses when they differ.
            var e = Assert.ThrowsAny<VelvelioException>(() => tab.StepsList.NextStepCommand.Execute(null));
            Assert.StartsWith("Se agregaron nuevas transacciones", e.GetUserFriendlyMessage());

            // Another workstation closes the register; its message never reaches this one.
            var period = new CashRegisterPeriod(cashRegister, null, DateTime.Now);
            // A separate messenger, so that the open details page hears nothing of this closure.
            new CashClosureBuilder(new WeakReferenceMessenger())
            {
                CashRegister = cashRegister,
                Period = period,
                ExpectedMovementsIds = CashClosureBuilder.GetIncludedMovementsIds(period),
                EndingCashAmount = 50,
                NextOpeningCashAmount = 50,
            }.Create();
            // Once the period is closed elsewhere, the same tab's save is refused with a different
            // message.
            e = Assert.ThrowsAny<VelvelioException>(() => tab.StepsList.NextStepCommand.Execute(null));
            Assert.StartsWith("La caja ya fue cerrada", e.GetUserFriendlyMessage());
            // The refused save added no closure, so the one made above is the only closure.
            Assert.Single(CashClosure.All());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ARegisterWithoutMovementsCloses(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var details = main.Navigate<CashRegisterDetailsViewModel>();
            details.ShowCashClosureTabCommand.Execute(null);
            var tab = (CashCloseTabViewModel)details.CurrentTab;
            // On an empty register, two steps forward take the closure through to the success tab.
            tab.StepsList.NextStepCommand.Execute(null);
            tab.StepsList.NextStepCommand.Execute(null);

            Assert.IsType<CashCloseSuccessTabViewModel>(details.CurrentTab);
            // With no movements, the closure ends at 0.
            Assert.Equal(0m, Assert.Single(CashClosure.All()).EndingCashAmount);
        }
    }
}
