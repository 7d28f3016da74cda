/*
 * Tests the sale details page and the sale editor on each database engine. A full edit voids the
 * old sale and saves a new one, and a quick edit changes the sale and its transaction in place.
 * Editing a sale offers again the debt and deposit it used, and overpaying or voiding a sale whose
 * debt was paid is refused. A Shop helper provides the register, product, client and other data.
 * The tests run commands on SaleDetailsViewModel and SaleEditViewModel and read the stored sales,
 * stock, balances, debts and deposits back.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.NewSale;
using Velvelio.App.ViewModels.NewSale.Lines;
using Velvelio.App.ViewModels.NewSale.Payments;
using Xunit;

namespace Velvelio.Tests.Sales
{
    public class SaleDetailsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void EditingASaleVoidsTheOldOneAndVoidingItRestoresTheStock(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var sale = shop.Sell(1000);

            var details = shop.Main.Navigate<SaleDetailsViewModel>(sale);
            // The full edit opens SaleEditViewModel in editing mode, loaded with the sale's 1000
            // total.
            details.EditSaleCommand.Execute(null);
            var form = Assert.IsType<SaleEditViewModel>(shop.Main.SelectedTab.Page);
            Assert.True(form.IsEditing);
            Assert.Equal(1000, form.MoneyTable.Total);
            // The 1000 line is raised to 1200.
            form.LinesTable.Lines.Single(l => l.Price == 1000).Price = 1200;
            form.SaveCommand.Execute(null);

            // The new sale is linked to the old one through EditedSaleId.
            var edited = Sale.Where("EditedSaleId", sale.Id).First();
            // The old sale's transaction can no longer be voided, because the edit voided it.
            Assert.False(Sale.Find(sale.Id).Transaction.CanBeVoided);
            // Stock is 9, one unit below the 10 it returns to once the edited sale is voided
            // below. The register's cash holds the new sale's 1200.
            Assert.Equal((1200m, 9, 1200m), (edited.Amount, Product.Find(shop.Product.Id).Stock, shop.Balance(shop.Register.CashAccountId)));

            details = shop.Main.Navigate<SaleDetailsViewModel>(edited);
            // Voiding asks first and then opens the cancellation's details page.
            details.VoidTransactionCommand.Execute(null);
            Assert.Contains(app.Dialogs.Shown, d => d.Kind == "ask");
            var cancellationPage = Assert.IsType<TransactionDetailsViewModel>(shop.Main.SelectedTab.Page);
            Assert.NotNull(Sale.Find(edited.Id).Transaction.VoidedByTransactionId);
            // The void gives the unit back to stock and takes the 1200 out of cash.
            Assert.Equal((10, 0m), (Product.Find(shop.Product.Id).Stock, shop.Balance(shop.Register.CashAccountId)));
            // The details page stops offering the void once its sale is voided.
            Assert.False(details.VoidTransactionCommand.CanExecute(null));

            // New notes on the voided sale reach its cancellation's open page, which stays a credit.
            var changed = new List<string>();
            // The handlers record what the cancellation page raises when the voided sale's notes
            // change.
            cancellationPage.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            var openCancelledRefreshed = false;
            cancellationPage.OpenCancelledTransactionCommand.CanExecuteChanged += (_, _) => openCancelledRefreshed = true;
            details.QuickEditCommand.Execute(null);
            details.EditForm.Notes = "Anulado por error de precio";
            details.EditForm.SaveCommand.Execute(null);
            // The cancellation page rereads its amount, and the amount stays -1200.
            Assert.Contains(nameof(TransactionDetailsViewModel.Amount), changed);
            Assert.True(openCancelledRefreshed);
            Assert.Equal(-1200m, cancellationPage.Amount);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void QuickEditChangesTheSaleAndItsTransaction(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var sale = shop.Sell(1000, "old111");
            var changed = new List<Sale>();
            // The list itself is the recipient, so the handler records every Sale change message
            // sent on the default messenger.
            WeakReferenceMessenger.Default.Register<EntityChangedMessage<Sale>>(changed, (r, m) => changed.Add(m.Entity));

            var details = shop.Main.Navigate<SaleDetailsViewModel>(sale);
            details.QuickEditCommand.Execute(null);
            var edit = details.EditForm;
            // This sale has a client field, and the quick edit shows it.
            Assert.True(edit.ClientNameIsVisible);
            edit.Reference = "new222";
            // The lists include entries with no model, hence the null-conditional match.
            edit.OperationKind = edit.OperationKindsList.Single(o => o.Model?.Id == shop.OperationKind.Id);
            edit.Competence = edit.CompetencesList.Single(c => c.Model?.Id == shop.Competence.Id);
            edit.Client = edit.ClientsList.Single(c => c.Id == shop.Client.Id);
            edit.Notes = "Entregar el lunes";
            edit.SaveCommand.Execute(null);

            Assert.Null(details.EditForm);
            // The save sends exactly one change message, for this sale.
            Assert.Equal(sale.Id, Assert.Single(changed).Id);
            sale = Sale.Find(sale.Id);
            // The reference is stored upper-cased: "new222" becomes "NEW222".
            Assert.Equal(("NEW222", shop.OperationKind.Id, shop.Competence.Id, shop.Client.Id), (sale.Reference, sale.OperationKindId, sale.CompetenceId, sale.ClientId));
            // The notes go on the transaction, and its description is rebuilt from the new
            // reference.
            Assert.Equal(("Entregar el lunes", "Trámite NEW222"), (sale.Transaction.Notes, sale.Transaction.Description));
            // The open page's model has the new reference without being navigated again.
            Assert.Equal("NEW222", details.ViewModel.Model.Reference);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void EditingASaleOffersAgainTheDebtAndDepositItUsed(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var debt = shop.Debt(300);
            var deposit = shop.Deposit(300);
            var builder = new SaleBuilder { CashRegister = shop.Register, Client = shop.Client };
            // This sale pays the whole 300 debt with the whole 300 deposit, which leaves nothing
            // unpaid and nothing available.
            builder.AddSaleLine(SaleLineInfo.ForDebtPayment(debt, 300));
            builder.AddPayment(SalePaymentInfo.ForDeposit(deposit, 300));
            var sale = builder.Create();

            shop.Main.Navigate<SaleDetailsViewModel>(sale).EditSaleCommand.Execute(null);
            var form = Assert.IsType<SaleEditViewModel>(shop.Main.SelectedTab.Page);
            // The editor raises no error even though the debt and deposit are used up, because
            // this sale's own use of them is offered again.
            Assert.Equal("", form.ErrorMessage);
            form.Reference = "dd444dd";
            form.SaveCommand.Execute(null);

            var edited = Sale.Where("EditedSaleId", sale.Id).First();
            // The edited sale keeps the same debt and deposit, and its reference is upper-cased.
            Assert.Equal(("DD444DD", debt.Id, deposit.Id), (edited.Reference, Assert.Single(edited.SaleLines).DebtId, Assert.Single(edited.SalePayments).DepositId));
            // After the edit, the debt is still fully paid and the deposit fully used.
            Assert.Equal((0m, 0m), (Debt.Find(debt.Id).UnpaidAmount, Deposit.Find(deposit.Id).AvailableAmount));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void OverpaymentsAndVoidingASaleWhoseDebtWasPaidAreRefused(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            var builder = new SaleBuilder { CashRegister = shop.Register, Client = shop.Client };
            builder.AddSaleLine(SaleLineInfo.ForProduct(shop.Product, 300));
            builder.AddPayment(SalePaymentInfo.ForNewDebt(300));
            var sale = builder.Create();
            shop.Deposit(100);

            // More than the debt owes, or than the deposit holds, blocks the save.
            var form = shop.Main.Navigate<SaleEditViewModel>();
            // The debt and deposit options appear only after the client is chosen.
            form.ClientInfo.Client = form.ClientInfo.ClientsList.Single(c => c.Id == shop.Client.Id);
            form.LinesTable.Lines[0].Option = form.LinesTable.OptionsList.OfType<LineDebtOption>().Single();
            // 400 is more than the 300 debt, so the form shows the error.
            form.LinesTable.Lines[0].Price = 400;
            Assert.Equal("Por favor complete los campos con errores.", form.ErrorMessage);
            form.LinesTable.Lines[0].Price = 50;
            var payments = (PaymentsTableViewModel)form.MoneyTable;
            payments.Payments[0].Option = payments.OptionsList.OfType<PaymentDepositOption>().Single();
            // 150 is more than the 100 deposit.
            payments.Payments[0].Amount = 150;
            Assert.Equal("Por favor complete los campos con errores.", form.ErrorMessage);
            payments.Payments[0].Amount = 50;
            // Cash is set to 0 so the payments, 50 from the deposit, match the 50 line.
            payments.CashPayment.Amount = 0;
            form.SaveCommand.Execute(null);
            // The debt of the first sale drops to 300 - 50 = 250.
            Assert.Equal(250m, Debt.Where("SaleId", sale.Id).First().UnpaidAmount);

            // Voiding the first sale would leave its debt below zero.
            var details = shop.Main.Navigate<SaleDetailsViewModel>(sale);
            details.VoidTransactionCommand.Execute(null);
            // The only dialog of the test is the error, so the void stopped before any
            // confirmation was asked.
            Assert.Equal("error", Assert.Single(app.Dialogs.Shown).Kind);
            // The refused void left the first sale voidable.
            Assert.True(Sale.Find(sale.Id).Transaction.CanBeVoided);
        }
    }
}
