/*
 * Tests the transaction details page on each database engine: voiding through the page, quick
 * edits of the notes, and cloning into the hub editor. Each test starts the app through HubSteps,
 * makes a bank with its form and posts a transaction with the builder. It then runs commands on
 * TransactionDetailsViewModel pages and checks the stored transactions, the balances and which tab
 * is selected.
 */
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Hub;
using Xunit;

namespace Velvelio.Tests.Hub
{
    public class TransactionDetailsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void VoidRestoresBalancesAndNeitherSideCanBeVoidedAgain(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var banco = HubSteps.NewBank(app, "Banco A", 0);
            // Post books from -amount and to +amount, so the register's cash account goes down 200
            // and the bank's account goes up 200. The void must reverse exactly these two
            // movements.
            var original = HubSteps.Post(DateTime.Now, caja.CashAccount, banco.Account, 200, "Reintegro");
            // Opened before the void and kept for the end of the test, to show that a page with
            // old data still cannot void the transaction twice.
            var stale = app.Main.Navigate<TransactionDetailsViewModel>(Transaction.Find(original.Id));

            var details = app.Main.Navigate<TransactionDetailsViewModel>(Transaction.Find(original.Id));
            // The handlers record what the voided page raises, so the test can check that it
            // refreshes itself after the void.
            var changed = new List<string>();
            details.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            var openVoidRefreshed = false;
            details.OpenVoidTransactionCommand.CanExecuteChanged += (_, _) => openVoidRefreshed = true;
            // The confirmation dialog is checked just below, and the asserts after it show that
            // the void went ahead.
            details.VoidTransactionCommand.Execute(null);

            // Dialog entries are kind, message and title.
            Assert.Contains(("ask", $"¿Está seguro que desea anular la transacción #{original.Id}?", "Anular la transacción"), app.Dialogs.Shown);
            var cancellationPage = Assert.IsType<TransactionDetailsViewModel>(app.Main.SelectedTab.Page);
            // The latest Other transaction is the cancellation: 200 back to the cash account and
            // -200 from the bank, in movement-number order.
            var cancellation = HubSteps.AssertMovements(TransactionType.Other, (caja.CashAccount, 200), (banco.Account, -200));
            Assert.Equal(cancellation.Id, cancellationPage.ViewModel.Id);
            Assert.Equal($"Anulación de transacción #{original.Id}: Reintegro", cancellation.Description);
            // The original, read fresh from the database, records which transaction voided it.
            Assert.Equal(cancellation.Id, Transaction.Find(original.Id).VoidedByTransactionId);
            HubSteps.AssertBalances((caja.CashAccount, 0), (banco.Account, 0));
            // The cancellation shows as a credit and leads back to the voided one.
            Assert.Equal(-200m, cancellationPage.Amount);
            Assert.True(cancellationPage.OpenCancelledTransactionCommand.CanExecute(null));

            // The voided page rereads every binding, and its "Ver anulación" turns on.
            Assert.Contains(string.Empty, changed);
            Assert.True(openVoidRefreshed);
            details.OpenVoidTransactionCommand.Execute(null);
            // Following the command selects a details page whose model is the cancellation.
            Assert.Equal(cancellation.Id, ((TransactionDetailsViewModel)app.Main.SelectedTab.Page).ViewModel.Id);

            // A cancellation cannot be voided, and a page opened fresh on the original no longer
            // offers the void.
            Assert.False(cancellationPage.VoidTransactionCommand.CanExecute(null));
            Assert.False(app.Main.Navigate<TransactionDetailsViewModel>(Transaction.Find(original.Id)).VoidTransactionCommand.CanExecute(null));

            // A page opened before the void still offers it; the void is refused on saving.
            var e = Assert.ThrowsAny<VelvelioException>(() => stale.VoidTransactionCommand.Execute(null));
            Assert.Equal($"No se puede anular la transacción #{original.Id} ya que ya fue anulada por medio de la transacción #{cancellation.Id}.", e.GetUserFriendlyMessage());
            // Only the original and its cancellation exist, so the refused void wrote no
            // transaction.
            Assert.Equal(2, Transaction.NewQuery().Count<int>());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void QuickEditNotesAndCloneOtherTransactionsIntoTheEditor(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var banco = HubSteps.NewBank(app, "Banco A", 0);
            var original = HubSteps.Post(DateTime.Now, banco.Account, caja.CashAccount, 80, "Reintegro");

            var details = app.Main.Navigate<TransactionDetailsViewModel>(original);
            // Quick edit opens the EditForm on the same page instead of navigating away.
            details.QuickEditCommand.Execute(null);
            // Notes over 255 characters are refused and the form stays open.
            details.EditForm.Notes = new string('x', 256);
            // The refused save leaves the form open and writes nothing, so the stored notes are
            // still null.
            details.EditForm.SaveCommand.Execute(null);
            Assert.NotNull(details.EditForm);
            Assert.Null(Transaction.Find(original.Id).Notes);
            // Surrounding spaces are trimmed on save, as the stored value below shows.
            details.EditForm.Notes = "  Devuelto por Ana ";
            details.EditForm.SaveCommand.Execute(null);
            // A successful save closes the form by setting it to null.
            Assert.Null(details.EditForm);
            Assert.Equal("Devuelto por Ana", Transaction.Find(original.Id).Notes);

            // The clone opens the hub editor in simple mode with the same accounts and amount, and
            // it carries the notes that were just edited.
            details.CloneTransactionCommand.Execute(null);
            var editor = Assert.IsType<HubTransactionEditViewModel>(app.Main.SelectedTab.Page);
            var simple = Assert.IsType<HubTransactionEditSimpleViewModel>(editor.CurrentMode);
            Assert.Equal((banco.AccountId, caja.CashAccountId, 80m, "Devuelto por Ana"), (simple.FromAccount.Model.Id, simple.ToAccount.Model.Id, simple.Amount, simple.Notes));
            // Saving the editor books a new transaction whose movements match the original's.
            editor.SaveCommand.Execute(null);
            var clone = HubSteps.AssertMovements(TransactionType.Other, (banco.Account, -80), (caja.CashAccount, 80));
            Assert.NotEqual(original.Id, clone.Id);

            // More than two movements open the advanced editor; other types are not cloned.
            var split = new TransactionBuilder { Notes = "Reparto" }.AddMovement(banco.Account, -90).AddMovement(caja.CashAccount, 60).AddMovement(Account.GetAdjustmentsAccount(), 30).Create();
            app.Main.Navigate<TransactionDetailsViewModel>(split).CloneTransactionCommand.Execute(null);
            var advanced = Assert.IsType<HubTransactionEditAdvancedViewModel>(((HubTransactionEditViewModel)app.Main.SelectedTab.Page).CurrentMode);
            // The advanced editor lists the amounts in the order the movements were added.
            Assert.Equal(new[] { -90m, 60m, 30m }, advanced.ModelsList.Select(m => m.Amount));
            Assert.Equal("Reparto", advanced.Notes);
            var transfer = HubSteps.Post(DateTime.Now, caja.CashAccount, banco.Account, 10, type: TransactionType.CashTransfer);
            // A CashTransfer page cannot run the clone command.
            Assert.False(app.Main.Navigate<TransactionDetailsViewModel>(transfer).CloneTransactionCommand.CanExecute(null));
        }
    }
}
