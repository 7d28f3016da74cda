/*
 * Drives the hub's operation forms, each opened by its title through HubSteps.Open, then fills and
 * saves them. It checks each posted transaction with HubSteps.AssertMovements, by type and with a
 * signed amount per account, and the resulting balances with HubSteps.AssertBalances. Each theory
 * runs per engine on its own TestApp started by HubSteps.Start. Amounts leaving an account are
 * negative and those entering are positive, so the lines of every asserted transaction add up to
 * zero. The tests also cover preselected values, validation limits and the admin-only account
 * adjustment.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Hub;
using Xunit;

namespace Velvelio.Tests.Hub
{
    public class HubOperationsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void CashTransferCashExtractionAndBankTransfer(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            // The second argument is the opening balance: Caja A ends at 700 after giving 300.
            var cajaA = CashRegister.CreateNewModel("Caja A", 1000);
            var cajaB = CashRegister.CreateNewModel("Caja B", 0);
            var bancoA = HubSteps.NewBank(app, "Banco A", 0);
            var bancoB = HubSteps.NewBank(app, "Banco B", 0);

            // The transfer picks accounts from plain lists, while the extraction below sets
            // SelectedItem on selector objects with their own Items.
            var transfer = HubSteps.Open<HubCashTransferViewModel>(app, "Movimiento de efectivo entre cajas");
            transfer.FromAccount = transfer.FromAccountsList.Single(c => c.Name == "Caja A");
            transfer.ToAccount = transfer.ToAccountsList.Single(c => c.Name == "Caja B");
            transfer.Amount = 300;
            transfer.SaveCommand.Execute(null);

            var extraction = HubSteps.Open<HubCashExtractionViewModel>(app, "Retiro de efectivo de caja");
            extraction.FromAccount.SelectedItem = extraction.FromAccount.Items.Single(a => a.Name == "Caja B");
            extraction.ToAccount.SelectedItem = extraction.ToAccount.Items.Single(a => a.Name == "Banco A");
            extraction.Amount = 100;
            extraction.SaveCommand.Execute(null);

            var bankTransfer = HubSteps.Open<HubBankTransferViewModel>(app, "Transferencia entre bancos");
            bankTransfer.FromAccount = bankTransfer.FromAccountsList.Single(b => b.Name == "Banco A");
            bankTransfer.ToAccount = bankTransfer.ToAccountsList.Single(b => b.Name == "Banco B");
            bankTransfer.Amount = 40;
            bankTransfer.SaveCommand.Execute(null);

            // After each save the hub index is the selected page again.
            Assert.IsType<HubIndexViewModel>(app.Main.SelectedTab.Page);
            HubSteps.AssertMovements(TransactionType.CashTransfer, (cajaA.CashAccount, -300), (cajaB.CashAccount, 300));
            HubSteps.AssertMovements(TransactionType.CashExtraction, (cajaB.CashAccount, -100), (bancoA.Account, 100));
            HubSteps.AssertMovements(TransactionType.BankTransfer, (bancoA.Account, -40), (bancoB.Account, 40));
            // Traced: Caja A 1000 - 300 = 700, Caja B 300 - 100 = 200, Banco A 100 - 40 = 60,
            // Banco B 40.
            HubSteps.AssertBalances((cajaA.CashAccount, 700), (cajaB.CashAccount, 200), (bancoA.Account, 60), (bancoB.Account, 40));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ClientDebtAndDebtCondonation(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var ana = new Client { Name = "Ana Pérez" };
            ana.Save();

            var debtForm = HubSteps.Open<HubDebtViewModel>(app, "Deuda de cliente");
            debtForm.ClientSelector.SelectedItem = debtForm.ClientSelector.Items.Single(c => c.Id == ana.Id);
            // The reference is entered in lower case and stored in upper case, AB123CD.
            debtForm.Reference = "ab123cd";
            debtForm.Amount = 500;
            debtForm.SaveCommand.Execute(null);

            var debt = Debt.Where("ClientId", ana.Id).First();
            Assert.Equal(("AB123CD", 500m), (debt.Reference, debt.InitialAmount));
            var adjustments = Account.GetAdjustmentsAccount();
            // A debt moves 500 out of the adjustments account into the debt's own account.
            HubSteps.AssertMovements(TransactionType.Debt, (adjustments, -500), (debt.Account, 500));

            // The client's only open debt is picked with its whole unpaid amount.
            var condonation = HubSteps.Open<HubDebtCondonationViewModel>(app, "Condonación de deuda de cliente");
            condonation.Client = condonation.Clients.Single(c => c.Id == ana.Id);
            Assert.Equal((debt.Id, 500m), (condonation.Debt.Model.Id, condonation.Amount));
            // 501 exceeds the 500 left on the debt, so the save is refused with that message; 200
            // then goes through.
            condonation.Amount = 501;
            condonation.SaveCommand.Execute(null);
            Assert.Contains("El monto es mayor al disponible en la deuda.", condonation.GetErrors().Select(e => e.ErrorMessage));
            condonation.Amount = 200;
            condonation.SaveCommand.Execute(null);

            HubSteps.AssertMovements(TransactionType.AccountAdjustment, (debt.Account, -200), (adjustments, 200));
            // Debt account 500 - 200 = 300, adjustments -500 + 200 = -300.
            HubSteps.AssertBalances((debt.Account, 300), (adjustments, -300));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ClientDepositRemembersDestinationAndDepositRefund(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var ana = new Client { Name = "Ana Pérez" };
            ana.Save();
            var banco = HubSteps.NewBank(app, "Banco A", 0);

            var depositForm = HubSteps.Open<HubDepositViewModel>(app, "Depósito de cliente");
            // No destination is preselected for this user's first deposit.
            Assert.Null(depositForm.ToAccountSelector.SelectedItem);
            depositForm.ClientSelector.SelectedItem = depositForm.ClientSelector.Items.Single(c => c.Id == ana.Id);
            depositForm.ToAccountSelector.SelectedItem = depositForm.ToAccountSelector.Items.Single(a => a.Name == "Banco A");
            depositForm.Amount = 800;
            depositForm.SaveCommand.Execute(null);

            var deposit = Deposit.Where("ClientId", ana.Id).First();
            Assert.Equal((banco.Id, 800m), (deposit.BankId, deposit.InitialAmount));
            // The deposit adds 800 to the bank and takes 800 from the deposit's own account.
            HubSteps.AssertMovements(TransactionType.Deposit, (banco.Account, 800), (deposit.Account, -800));

            // The next deposit starts on the destination this user chose last time.
            var next = HubSteps.Open<HubDepositViewModel>(app, "Depósito de cliente");
            Assert.Equal(banco.AccountId, next.ToAccountSelector.SelectedItem.Model.Id);
            // Cancelling leaves this second form unsaved.
            next.CancelCommand.Execute(null);

            // The client's only deposit with money left is picked, refunded from where it went.
            var refund = HubSteps.Open<HubDepositRefundViewModel>(app, "Reembolso de depósito de cliente");
            refund.Client = refund.Clients.Single(c => c.Id == ana.Id);
            // The refund proposes the 800 left and, as source, the bank the deposit went to.
            Assert.Equal((800m, banco.AccountId), (refund.Amount, refund.SourceAccount.Model.Id));
            refund.Amount = 300;
            refund.SaveCommand.Execute(null);

            HubSteps.AssertMovements(TransactionType.DepositRefund, (banco.Account, -300), (deposit.Account, 300));
            // Bank 800 - 300 = 500, deposit account -800 + 300 = -500.
            HubSteps.AssertBalances((banco.Account, 500), (deposit.Account, -500));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void PaymentMethodAndSupplierSettlements(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var adjustments = Account.GetAdjustmentsAccount();
            var banco = HubSteps.NewBank(app, "Banco A", 0);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var tarjeta = PaymentMethod.CreateNewModel("Tarjeta", 0);
            var registro = Supplier.CreateNewModel("Registro", SettlementPeriod.Undefined, 0);
            // Sales of earlier days, and one of today that is after the settlement date.
            HubSteps.Post(DateTime.Today.AddDays(-3), adjustments, tarjeta.Account, 1000);
            // This sale is dated now, after a ToDate of yesterday, so the 50 stays out of the
            // settlement and remains on the card account.
            HubSteps.Post(DateTime.Now, adjustments, tarjeta.Account, 50);
            HubSteps.Post(DateTime.Today.AddDays(-3), registro.Account, adjustments, 600);

            var pmSettlement = HubSteps.Open<HubPaymentMethodSettlementViewModel>(app, "Liquidación de medio de pago");
            pmSettlement.PaymentMethod = pmSettlement.PaymentMethodsList.Single(p => p.Id == tarjeta.Id);
            pmSettlement.Bank = pmSettlement.BanksList.Single(b => b.Id == banco.Id);
            pmSettlement.ToDate = DateTime.Today.AddDays(-1);
            pmSettlement.Amount = 970;
            // Settled card sales show as -1000, and fees are 1000 - 970 = 30.
            Assert.Equal((-1000m, 30m), (pmSettlement.TotalSalesAmount, pmSettlement.FeesAmount));
            pmSettlement.SaveCommand.Execute(null);

            var settlement = HubSteps.AssertMovements(TransactionType.PaymentMethodSettlement,
                (tarjeta.Account, -1000), (banco.Account, 970), (tarjeta.FeesAccount, 30));
            // The settlement is dated at the last second of ToDate, one second before today.
            Assert.Equal(DateTime.Today.AddSeconds(-1), settlement.TransactionDate);
            HubSteps.AssertBalances((tarjeta.Account, 50), (banco.Account, 970));

            var supplierSettlement = HubSteps.Open<HubSupplierSettlementViewModel>(app, "Liquidación de organismo");
            supplierSettlement.Supplier = supplierSettlement.SuppliersList.Single(s => s.Model.Id == registro.Id);
            // The chosen supplier can be cleared and chosen again.
            supplierSettlement.Supplier = null;
            Assert.False(supplierSettlement.IsSupplierSelected);
            supplierSettlement.Supplier = supplierSettlement.SuppliersList.Single(s => s.Model.Id == registro.Id);
            // The cash register is found among the payment accounts by its cash account.
            supplierSettlement.PaymentAccount.SelectedItem = supplierSettlement.PaymentAccount.Items.Single(a => a.Model.Id == caja.CashAccountId);
            supplierSettlement.Amount = 550;
            // The supplier's 600 of sales are positive here; fees are 600 - 550 = 50, taken from
            // the income account.
            Assert.Equal((600m, 50m), (supplierSettlement.TotalSalesAmount, supplierSettlement.FeesAmount));
            supplierSettlement.SaveCommand.Execute(null);

            HubSteps.AssertMovements(TransactionType.SupplierSettlement,
                (registro.Account, 600), (caja.CashAccount, -550), (Account.GetIncomeAccount(), -50));
            // The supplier account goes -600 + 600 = 0; the cash register started at 0 and paid
            // 550.
            HubSteps.AssertBalances((registro.Account, 0), (caja.CashAccount, -550));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ExpensePaymentAndAccountAdjustmentForAdminsOnly(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            // Banco A opens at 100, which the adjustment below raises to 250.
            var banco = HubSteps.NewBank(app, "Banco A", 100);
            var luz = Expense.CreateNewModel("Luz", "", "");

            // The test picks only the source account; the payment lands on Luz's account, and the
            // description takes Luz's name.
            var payment = HubSteps.Open<HubExpensePaymentViewModel>(app, "Pago de cuenta de egreso");
            payment.FromAccount.SelectedItem = payment.FromAccount.Items.Single(a => a.Model.Id == caja.CashAccountId);
            payment.Amount = 120;
            payment.SaveCommand.Execute(null);

            var transaction = HubSteps.AssertMovements(TransactionType.ExpensePayment, (caja.CashAccount, -120), (luz.Account, 120));
            Assert.Equal("Pago de Luz", transaction.Description);

            // The balance is brought to the amount given, against the adjustments account.
            var adjustment = HubSteps.Open<HubAccountAdjustmentViewModel>(app, "Ajuste de cuenta");
            adjustment.SelectedAccount = adjustment.AccountsList.Single(a => a.Model.Id == banco.AccountId);
            adjustment.Amount = 250;
            // AdjustmentAmount is the target less the current balance: 250 - 100 = 150.
            Assert.Equal(150, adjustment.AdjustmentAmount);
            adjustment.SaveCommand.Execute(null);

            HubSteps.AssertMovements(TransactionType.AccountAdjustment, (banco.Account, 150), (Account.GetAdjustmentsAccount(), -150));
            // The cash register, at 0 before, paid the 120 to Luz.
            HubSteps.AssertBalances((banco.Account, 250), (caja.CashAccount, -120), (luz.Account, 120));

            // A cashier logging in gets the hub without it.
            app.LogIn(UserRole.Cashier);
            WeakReferenceMessenger.Default.Send(new StartupCompletedMessage());
            var hub = app.Main.Navigate<HubIndexViewModel>();
            // Logged in as a cashier, the hub lists no Ajuste de cuenta option.
            Assert.DoesNotContain(hub.Options, o => o.Name == "Ajuste de cuenta");
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void OtherTransactionSimpleWithSwapAndAdvanced(string engine)
        {
            using var app = new TestApp();
            HubSteps.Start(app, engine);
            var caja = CashRegister.Where("Name", "Caja principal").First();
            var banco = HubSteps.NewBank(app, "Banco A", 0);
            var luz = Expense.CreateNewModel("Luz", "", "");

            var simpleEditor = HubSteps.Open<HubTransactionEditViewModel>(app, "Otra transacción");
            // The editor opens in simple mode.
            var simple = Assert.IsType<HubTransactionEditSimpleViewModel>(simpleEditor.CurrentMode);
            simple.FromAccount = simple.AccountsList.Single(a => a.Model.Id == banco.AccountId);
            simple.ToAccount = simple.AccountsList.Single(a => a.Model.Id == caja.CashAccountId);
            simple.Amount = 75;
            // The swap turns Banco A to Caja into Caja to Banco A, so the cash register gives the
            // 75.
            simple.SwapAccountsCommand.Execute(null);
            simpleEditor.SaveCommand.Execute(null);

            HubSteps.AssertMovements(TransactionType.Other, (caja.CashAccount, -75), (banco.Account, 75));

            var advancedEditor = HubSteps.Open<HubTransactionEditViewModel>(app, "Otra transacción");
            // Switching to advanced mode replaces CurrentMode with the advanced editor.
            advancedEditor.IsShowingAdvancedMode = true;
            var advanced = Assert.IsType<HubTransactionEditAdvancedViewModel>(advancedEditor.CurrentMode);
            advanced.ModelsList[0].Account = advanced.AccountsList.Single(a => a.Model.Id == banco.AccountId);
            advanced.ModelsList[0].Amount = -100;
            // With two lines the other one balances itself.
            Assert.Equal(100, advanced.ModelsList[1].Amount);
            // A third line is added; the lines -100, 60 and 40 sum to zero.
            advanced.AddCommand.Execute(null);
            advanced.ModelsList[1].Account = advanced.AccountsList.Single(a => a.Model.Id == caja.CashAccountId);
            advanced.ModelsList[1].Amount = 60;
            advanced.ModelsList[2].Account = advanced.AccountsList.Single(a => a.Model.Id == luz.AccountId);
            advanced.ModelsList[2].Amount = 40;
            advancedEditor.SaveCommand.Execute(null);

            HubSteps.AssertMovements(TransactionType.Other, (banco.Account, -100), (caja.CashAccount, 60), (luz.Account, 40));
            // Banco A 75 - 100 = -25, Caja -75 + 60 = -15, Luz 40.
            HubSteps.AssertBalances((banco.Account, -25), (caja.CashAccount, -15), (luz.Account, 40));
            Assert.IsType<HubIndexViewModel>(app.Main.SelectedTab.Page);
        }
    }
}
