/*
 * Checks that the hub's "Otra transacción" editor refuses bad input, keeps itself open and saves
 * nothing. The first test leaves simple mode without a destination or amount, then fills advanced
 * mode with unbalanced rows and then with a repeated account. The second test posts cash into the
 * main register, closes its period up to now, and then tries a future date and a date inside that
 * closed period. Each test runs once per engine listed by TestDatabases and starts the main window
 * through HubSteps.
 */
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Hub;
using Xunit;

namespace Velvelio.Tests.Hub
{
    public class HubRulesTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ZeroAmountMissingAccountUnbalancedAndRepeatedMovementsAreRefused(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var banco = HubSteps.NewBank(app, "Banco A", 0);

            var editor = HubSteps.Open<HubTransactionEditViewModel>(app, "Otra transacción");
            var simple = (HubTransactionEditSimpleViewModel)editor.CurrentMode;
            simple.FromAccount = simple.AccountsList.Single(a => a.Model.Id == caja.CashAccountId);
            editor.SaveCommand.Execute(null);
            // Only FromAccount is set, so the amount is still zero and two validation errors come
            // back. Order() sorts them, so the assertion does not depend on the order in which
            // they are reported.
            Assert.Equal(new[] { "El campo Cuenta de destino es requerido", "El monto debe ser positivo" },
                simple.GetErrors().Select(e => e.ErrorMessage).Order());

            // The advanced mode starts with two rows, indexes 0 and 1. AddCommand appends the
            // third row used below.
            editor.IsShowingAdvancedMode = true;
            var advanced = (HubTransactionEditAdvancedViewModel)editor.CurrentMode;
            advanced.ModelsList[0].Account = advanced.AccountsList.Single(a => a.Model.Id == caja.CashAccountId);
            advanced.ModelsList[1].Account = advanced.AccountsList.Single(a => a.Model.Id == banco.AccountId);
            advanced.ModelsList[0].Amount = -100;
            advanced.AddCommand.Execute(null);
            advanced.ModelsList[2].Account = advanced.AccountsList.Single(a => a.Model.Id == banco.AccountId);
            advanced.ModelsList[2].Amount = 30;
            editor.SaveCommand.Execute(null);
            // The row amounts do not add up to zero, so the save is refused with the gap shown in
            // the debit column. {30m:C} formats with the current culture, as the program's message
            // does.
            Assert.Equal($"El total de los créditos debe ser igual al total de los débitos. Faltan {30m:C} en la columna del debe (débitos)", advanced.ErrorMessage);

            // Setting this row to 70 balances the rows: -100 + 70 + 30 = 0. The next refusal is
            // therefore the repeated bank account in rows 1 and 2.
            advanced.ModelsList[1].Amount = 70;
            editor.SaveCommand.Execute(null);
            Assert.Equal("La cuenta Banco A esta repetida. Solo puede aparecer una sola vez cada cuenta por transacción.", advanced.ErrorMessage);

            // A refusal neither closes the editor tab nor writes a transaction.
            Assert.Same(editor, app.Main.SelectedTab.Page);
            Assert.Empty(Transaction.Where("Type", TransactionType.Other).Get());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void FutureDateAndDateInsideAClosedCashPeriodAreRefusedWithTheProgramsMessage(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var banco = HubSteps.NewBank(app, "Banco A", 0);
            // The register had cash two days ago and was closed now, as its details page closes it.
            HubSteps.Post(DateTime.Now.AddDays(-2), Account.GetAdjustmentsAccount(), caja.CashAccount, 100);
            // A period with no start that ends now, closed with the movement ids it includes, so
            // the 100 posted two days ago falls inside a closed period.
            var period = new CashRegisterPeriod(caja, null, DateTime.Now);
            new CashClosureBuilder { CashRegister = caja, Period = period, ExpectedMovementsIds = CashClosureBuilder.GetIncludedMovementsIds(period) }.Create();

            var editor = HubSteps.Open<HubTransactionEditViewModel>(app, "Otra transacción");
            var simple = (HubTransactionEditSimpleViewModel)editor.CurrentMode;
            simple.FromAccount = simple.AccountsList.Single(a => a.Model.Id == banco.AccountId);
            simple.ToAccount = simple.AccountsList.Single(a => a.Model.Id == caja.CashAccountId);
            simple.Amount = 10;

            // Tomorrow's date is refused with a thrown VelvelioException rather than a validation
            // message, and the text is read through GetUserFriendlyMessage.
            simple.SelectedDate = DateTime.Now.AddDays(1);
            var e = Assert.ThrowsAny<VelvelioException>(() => editor.SaveCommand.Execute(null));
            Assert.Equal("No se puede crear una transacción en el futuro", e.GetUserFriendlyMessage());

            // Yesterday lies inside the closed period, and the transaction moves money into the
            // closed register's cash account.
            simple.SelectedDate = DateTime.Now.AddDays(-1);
            e = Assert.ThrowsAny<VelvelioException>(() => editor.SaveCommand.Execute(null));
            Assert.Equal("No se puede crear la transacción porque uno de sus movimientos impactaría en una caja que ya fue cerrada en el periodo indicado en la fecha de la transacción.", e.GetUserFriendlyMessage());

            Assert.Same(editor, app.Main.SelectedTab.Page);
            // The one Other transaction is the setup posting, since HubSteps.Post defaults to that
            // type. Both balances are unchanged at 100 and 0.
            Assert.Single(Transaction.Where("Type", TransactionType.Other).Get());
            HubSteps.AssertBalances((caja.CashAccount, 100), (banco.Account, 0));
        }
    }
}
