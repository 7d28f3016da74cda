/*
 * Drives the edit forms for cash registers, suppliers, banks and payment methods through a create
 * and an edit, and reads back the entity and its account after each save. It also checks that a
 * desired-balance change is refused when the account's balance moved after the form was loaded.
 * AssertAccount compares type, name and balance as one tuple, so a failure shows all three at
 * once.
 */
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using Xunit;

namespace Velvelio.Tests.Config
{
    /// <summary>
    /// Forms whose entity holds its money in accounts: saving writes the entity and its accounts,
    /// and a desired balance becomes an adjustment transaction.
    /// </summary>
    public class AccountFormsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void FormsCreateAndEditEntitiesWithTheirAccountsAndAdjustments(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);

            // The padded name is expected back trimmed, as "Caja 2", on the register's cash
            // account. The balance goes from nothing to 100.
            var register = app.SaveForm<CashRegisterFormViewModel, CashRegister>(null, f => { f.Name = " Caja 2 "; f.DesiredBalance = 100; });
            AssertAccount(register.CashAccountId, AccountType.CashAccount, "Caja 2", 100);
            // This edit renames the account along with the register and moves its balance from 100
            // to 250.
            register = app.SaveForm<CashRegisterFormViewModel, CashRegister>(register, f => { f.Name = "Caja B"; f.DesiredBalance = 250; });
            Assert.Equal("Caja B", CashRegister.Find(register.Id).Name);
            AssertAccount(register.CashAccountId, AccountType.CashAccount, "Caja B", 250);

            var supplier = app.SaveForm<SupplierFormViewModel, Supplier>(null, f =>
            {
                f.Name = "Registro Automotor";
                f.SettlementPeriod = f.SettlementPeriodsList.Single(p => p.Value == SettlementPeriod.Weekly);
                f.DesiredBalance = -40;
            });
            AssertAccount(supplier.AccountId, AccountType.SupplierAccount, "Registro Automotor", -40);
            // This edit sets no DesiredBalance, and the account is expected to stay at -40 under
            // the new name, so it adds no adjustment.
            supplier = app.SaveForm<SupplierFormViewModel, Supplier>(supplier, f =>
            {
                f.Name = "Registro Seccional";
                f.SettlementPeriod = f.SettlementPeriodsList.Single(p => p.Value == SettlementPeriod.Monthly);
            });
            Assert.Equal(SettlementPeriod.Monthly, Supplier.Find(supplier.Id).SettlementPeriod);
            AssertAccount(supplier.AccountId, AccountType.SupplierAccount, "Registro Seccional", -40);

            var bank = app.SaveForm<BankFormViewModel, Bank>(null, f => { f.Name = "Banco Nación"; f.Cbu = " 0110 "; f.DesiredBalance = 1000; });
            // The CBU is stored trimmed, as names are.
            Assert.Equal("0110", Bank.Find(bank.Id).Cbu);
            AssertAccount(bank.AccountId, AccountType.BankAccount, "Banco Nación", 1000);
            app.SaveForm<BankFormViewModel, Bank>(bank, f => { f.Name = "Banco Provincia"; f.Notes = "Cuenta corriente"; f.DesiredBalance = 900; });
            Assert.Equal("Cuenta corriente", Bank.Find(bank.Id).Notes);
            AssertAccount(bank.AccountId, AccountType.BankAccount, "Banco Provincia", 900);

            // A payment method's adjustment is balanced against its own fees account.
            var method = app.SaveForm<PaymentMethodFormViewModel, PaymentMethod>(null, f => { f.Name = "Tarjeta"; f.DesiredBalance = 300; });
            AssertAccount(method.AccountId, AccountType.PaymentMethodAccount, "Tarjeta", 300);
            // The fees account has the method's name and the opposite balance: 300 against -300.
            AssertAccount(method.FeesAccountId, AccountType.PaymentMethodFeesAccount, "Tarjeta", -300);
            // This rename carries no balance, so the fees account follows the new name and stays
            // at -300.
            app.SaveForm<PaymentMethodFormViewModel, PaymentMethod>(method, f => f.Name = "Débito");
            AssertAccount(method.FeesAccountId, AccountType.PaymentMethodFeesAccount, "Débito", -300);

            // Six adjustments are expected: two for the register (100, then 250), one for the
            // supplier (-40), two for the bank (1000, then 900) and one for the payment method
            // (300). The edits that set no balance add none.
            Assert.Equal(6, Transaction.Where("Type", TransactionType.AccountAdjustment).Count<int>());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AnAdjustmentOverABalanceChangedSinceLoadingIsRefused(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            // The register is created directly with a balance of 100, before the form loads it.
            var register = CashRegister.CreateNewModel("Caja 2", 100);

            var form = app.Main.Navigate<CashRegisterFormViewModel>(register);
            // The balance is moved to 150 after the form has loaded, so the balance the form holds
            // is now out of date.
            register.CashAccount.CreateAdjustment(150);
            form.DesiredBalance = 500;

            // The asserts that follow show that the refused save changes nothing: the account
            // stays at 150, and the form's DesiredBalance is reset to the current 150 instead of
            // keeping the requested 500.
            var e = Assert.ThrowsAny<VelvelioException>(() => form.SaveCommand.Execute(null));
            Assert.Contains("cambió mientras usted completaba el formulario", e.GetUserFriendlyMessage());
            Assert.Equal(150, register.CashAccount.GetCurrentBalance());
            Assert.Equal(150, form.DesiredBalance);
        }

        private static void AssertAccount(long id, AccountType type, string name, decimal balance)
        {
            var account = Account.Find(id);
            Assert.Equal((type, name, balance), (account.Type, account.Name, account.BalanceAmount));
        }
    }
}
