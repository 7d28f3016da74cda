/*
 * Tests for the full sale form. GeneralInfo and ClientInfo set the sale's data, LinesTable holds
 * its lines and MoneyTable holds its payments, which are refunds when the total is negative. The
 * cash payment takes whatever the other payments leave uncovered. MissingAmountBanner reports a
 * shortfall or excess and can settle it in cash. Saving writes the sale with its lines, payments
 * and transaction, then replaces the tab with a new blank form whose PreviousSale is the saved
 * sale.
 */
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.NewSale;
using Velvelio.App.ViewModels.NewSale.Lines;
using Velvelio.App.ViewModels.NewSale.Payments;
using Xunit;

namespace Velvelio.Tests.Sales
{
    public class SaleEditTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void NewSaleByCardAndCashIsSavedAndTheFormReopensBlank(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var form = shop.Main.Navigate<SaleEditViewModel>();

            form.GeneralInfo.Reference = "ab123cd";
            // These lists contain an entry with a null Model, hence the ?., and the shop's entries
            // are chosen by id.
            form.GeneralInfo.OperationKind = form.GeneralInfo.OperationKindsList.Single(o => o.Model?.Id == shop.OperationKind.Id);
            form.GeneralInfo.Competence = form.GeneralInfo.CompetencesList.Single(c => c.Model?.Id == shop.Competence.Id);
            // The toggle sets the new-vehicle flag, which the saved sale later shows as true.
            form.GeneralInfo.ToggleIsNewVehicleCommand.Execute(null);
            // "Ver" opens only a real client, not the "no client" entry.
            Assert.False(form.ClientInfo.OpenClientDetailsCommand.CanExecute(null));
            form.ClientInfo.Client = form.ClientInfo.ClientsList.Single(c => c.Id == shop.Client.Id);
            Assert.True(form.ClientInfo.OpenClientDetailsCommand.CanExecute(null));

            var line = form.LinesTable.Lines[0];
            line.Option = form.LinesTable.OptionsList.OfType<LineProductOption>().Single();
            line.Price = 1000;
            var payments = (PaymentsTableViewModel)form.MoneyTable;
            // With no other payment, cash takes the whole 1000 total.
            Assert.Equal(1000, payments.CashPayment.Amount);

            // Choosing the card moves the whole amount from cash to the card line.
            var card = payments.Payments[0];
            card.Option = payments.OptionsList.OfType<PaymentPaymentMethodOption>().Single();
            Assert.Equal(0, payments.CashPayment.Amount);
            // Cash stays at 0 after the card takes 600, so 400 of the 1000 is not covered.
            card.Amount = 600;

            // 400 short: refused, and the banner offers to add them in cash.
            Assert.False(form.SaveCommand.CanExecute(null));
            // Running the command while CanExecute is false writes no sale and only sets the
            // banner's missing amount.
            form.SaveCommand.Execute(null);
            Assert.Equal(0, Sale.NewQuery().Count<int>());
            Assert.Equal(400, form.MissingAmountBanner.MissingAmount);
            // The 400 goes into cash. Receiving 500 for it means 100 in change.
            form.MissingAmountBanner.AddMissingAmountCommand.Execute(null);
            payments.CashPayment.CashReceivedAmount = 500;
            Assert.Equal(100, payments.CashPayment.CashChangeGivenAmount);
            Assert.True(form.SaveCommand.CanExecute(null));
            form.SaveCommand.Execute(null);

            // The saved form is replaced by a new instance.
            var next = Assert.IsType<SaleEditViewModel>(shop.Main.SelectedTab.Page);
            Assert.NotSame(form, next);
            var sale = Sale.Find(next.PreviousSale.Model.Id);
            Assert.Equal(("AB123CD", true, shop.Client.Id, shop.Competence.Id, shop.OperationKind.Id), (sale.Reference, sale.IsNewVehicle, sale.ClientId, sale.CompetenceId, sale.OperationKindId));
            // The stored amount is the 1000 total. The 500 received and 100 change are stored
            // separately.
            Assert.Equal((1000m, 500m, 100m), (sale.Amount, sale.CashReceivedAmount, sale.CashChangeGivenAmount));
            Assert.Equal(TransactionType.Sale, sale.Transaction.Type);
            var saleLine = Assert.Single(sale.SaleLines);
            Assert.Equal((SaleLineType.Product, shop.Product.Id, 1000m), (saleLine.Type, saleLine.ProductId, saleLine.Price));
            Assert.Equal(new[] { (SalePaymentType.Cash, 400m), (SalePaymentType.PaymentMethod, 600m) },
                sale.SalePayments.Select(p => (p.Type, p.Amount)).OrderBy(p => p.Type));
            Assert.Equal(9, Product.Find(shop.Product.Id).Stock);
            // Cash gains 400, not the 500 received, because the 100 change goes back out.
            Assert.Equal((600m, 400m), (shop.Balance(shop.Card.AccountId), shop.Balance(shop.Register.CashAccountId)));

            // The blank form remembers the competence and operation kind.
            Assert.Equal((0m, ""), (next.LinesTable.Total, next.Reference));
            Assert.Equal(shop.Competence.Id, next.GeneralInfo.Competence.Model.Id);
            Assert.Equal(shop.OperationKind.Id, next.GeneralInfo.OperationKind.Model.Id);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void SalePaysADebtWithADepositAndLeavesANewDebt(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            // The client has a 300 debt with reference xyz789 and a 200 deposit.
            var debt = shop.Debt(300, "xyz789");
            var deposit = shop.Deposit(200);
            var form = shop.Main.Navigate<SaleEditViewModel>();
            form.ClientInfo.Client = form.ClientInfo.ClientsList.Single(c => c.Id == shop.Client.Id);

            // The client's only debt is picked by itself, with its unpaid amount and reference.
            form.LinesTable.Lines[0].Option = form.LinesTable.OptionsList.OfType<LineDebtOption>().Single();
            // The debt line takes the unpaid 300 and fills the sale's reference with the debt's
            // reference in upper case.
            Assert.Equal((300m, "XYZ789"), (form.LinesTable.Lines[0].Price, form.Reference));
            form.LinesTable.Lines[1].Option = form.LinesTable.OptionsList.OfType<LineProductOption>().Single();
            // With the 1000 product, the total is 1300.
            form.LinesTable.Lines[1].Price = 1000;

            var payments = (PaymentsTableViewModel)form.MoneyTable;
            payments.Payments[0].Option = payments.OptionsList.OfType<PaymentDepositOption>().Single();
            // The deposit pays its full 200, so cash takes 1300 - 200 = 1100.
            Assert.Equal((200m, 1100m), (payments.Payments[0].Amount, payments.CashPayment.Amount));
            payments.Payments[1].Option = payments.OptionsList.OfType<PaymentDebtOption>().Single();
            payments.Payments[1].Amount = 500;

            // Cash took the rest of the total without the deposit: 200 over, taken back from cash.
            Assert.Equal($"Sobran {200m:C}", form.MissingAmountBanner.MessageText);
            Assert.False(form.SaveCommand.CanExecute(null));
            // After the 500 new-debt payment, cash is 1300 - 500 = 800, and 800 + 200 + 500 = 1500
            // is 200 over. Taking the 200 back leaves cash at 600, and 600 + 200 + 500 = 1300.
            form.MissingAmountBanner.AddMissingAmountCommand.Execute(null);
            form.SaveCommand.Execute(null);

            var sale = Assert.Single(Sale.All());
            // Sorted by type, the product line comes before the debt payment, and only the debt
            // payment carries the debt's id.
            Assert.Equal(new[] { (SaleLineType.Product, (long?)null, 1000m), (SaleLineType.DebtPayment, debt.Id, 300m) },
                sale.SaleLines.Select(l => (l.Type, l.DebtId, l.Price)).OrderBy(l => l.Type));
            Assert.Equal(new[] { (SalePaymentType.Cash, (long?)null, 600m), (SalePaymentType.Deposit, deposit.Id, 200m), (SalePaymentType.Debt, null, 500m) },
                sale.SalePayments.Select(p => (p.Type, p.DepositId, p.Amount)).OrderBy(p => p.Type));
            Assert.Equal((0m, 0m), (Debt.Find(debt.Id).UnpaidAmount, Deposit.Find(deposit.Id).AvailableAmount));
            var newDebt = Debt.Where("SaleId", sale.Id).First();
            // The new-debt payment creates a debt linked to the sale, with the sale's client and
            // the reference taken from the old debt.
            Assert.Equal((500m, 500m, shop.Client.Id, "XYZ789"), (newDebt.InitialAmount, newDebt.UnpaidAmount, newDebt.ClientId, newDebt.Reference));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void NegativeTotalsAreRefundedInCashOrToANewDeposit(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var form = shop.Main.Navigate<SaleEditViewModel>();
            form.LinesTable.Lines[0].Option = form.LinesTable.OptionsList.OfType<LineProductOption>().Single();
            // A negative price gives a negative total, which switches the money table to refunds.
            // Saving is refused until a refund mode is chosen.
            form.LinesTable.Lines[0].Price = -150;

            var refunds = Assert.IsType<RefundsTableViewModel>(form.MoneyTable);
            Assert.False(form.SaveCommand.CanExecute(null));
            // Cash mode saves a single CashRefund payment of -150 and takes 150 out of the
            // register's cash.
            refunds.SelectCashModeCommand.Execute(null);
            form.SaveCommand.Execute(null);
            var cashRefund = Assert.Single(Assert.Single(Sale.All()).SalePayments);
            Assert.Equal((SalePaymentType.CashRefund, -150m), (cashRefund.Type, cashRefund.Amount));
            Assert.Equal(-150m, shop.Balance(shop.Register.CashAccountId));

            // A walk-in client by name gets the refund as a deposit.
            form = (SaleEditViewModel)shop.Main.SelectedTab.Page;
            form.ClientName = "Juan Pérez";
            form.LinesTable.Lines[0].Option = form.LinesTable.OptionsList.OfType<LineProductOption>().Single();
            form.LinesTable.Lines[0].Price = -200;
            ((RefundsTableViewModel)form.MoneyTable).SelectDepositModeCommand.Execute(null);
            form.SaveCommand.Execute(null);
            var deposit = Assert.Single(Deposit.All());
            Assert.Equal(("Juan Pérez", 200m, 200m), (deposit.ClientName, deposit.InitialAmount, deposit.AvailableAmount));
            var depositRefund = Assert.Single(Sale.Find(deposit.SaleId).SalePayments);
            Assert.Equal((SalePaymentType.DepositRefund, -200m, deposit.Id), (depositRefund.Type, depositRefund.Amount, depositRefund.DepositId));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void SalesStartFromADebtThatTheyPayOrFromADepositThatPaysThem(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var debt = shop.Debt(300, "aa111aa");
            var deposit = shop.Deposit(500);

            // Starting from the debt fills in its client and reference, plus a 300 line matched by
            // 300 in the money table, so the form saves as it is and clears the debt.
            shop.Main.Navigate<DebtDetailsViewModel>(debt).NewSaleCommand.Execute(null);
            var form = Assert.IsType<SaleEditViewModel>(shop.Main.SelectedTab.Page);
            Assert.Equal((shop.Client.Id, "AA111AA", 300m, 300m), (form.Client.Id, form.Reference, form.LinesTable.Total, form.MoneyTable.Total));
            form.SaveCommand.Execute(null);
            Assert.Equal(0m, Debt.Find(debt.Id).UnpaidAmount);

            shop.Main.Navigate<DepositDetailsViewModel>(deposit).NewSaleCommand.Execute(null);
            form = Assert.IsType<SaleEditViewModel>(shop.Main.SelectedTab.Page);
            // Starting from the deposit puts its 500 in the money table, so a 500 product line
            // balances the sale and uses up the deposit.
            Assert.Equal((shop.Client.Id, 500m), (form.Client.Id, form.MoneyTable.Total));
            form.LinesTable.Lines[0].Option = form.LinesTable.OptionsList.OfType<LineProductOption>().Single();
            form.LinesTable.Lines[0].Price = 500;
            form.SaveCommand.Execute(null);
            Assert.Equal(0m, Deposit.Find(deposit.Id).AvailableAmount);
            Assert.Equal(2, Sale.NewQuery().Count<int>());
        }
    }
}
