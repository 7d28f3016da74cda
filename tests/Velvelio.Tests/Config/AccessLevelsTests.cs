/*
 * Tests per-operator account permissions end to end. An admin sets levels in the bank and expense
 * edit forms, and a second admin reads them back. Then a cashier logs in, and the test checks
 * which accounts reach the config lists, the account selector and the config navbar. The order of
 * steps matters: the levels are saved while the first admin is logged in, and every permission row
 * must keep that admin's id as its creator.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Forms;
using Velvelio.App.ViewModels.Hub;
using Xunit;

namespace Velvelio.Tests.Config
{
    public class AccessLevelsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AnAccountLockedForAnOperatorIsHiddenFromTheirListsAndSelectors(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            var cashier = new User { Name = "Operador", Password = Auth.Hash("secreto123"), Role = UserRole.Cashier };
            cashier.Save();
            var locked = app.SaveForm<BankFormViewModel, Bank>(null, f => f.Name = "Banco Oculto");
            var writeOnly = app.SaveForm<BankFormViewModel, Bank>(null, f => f.Name = "Banco Operable");
            app.SaveForm<BankFormViewModel, Bank>(null, f => f.Name = "Banco Abierto");
            // Code and notes are given with spaces around them so the next assertion can show that
            // the saved account has the trimmed code "S1" and that blank notes are stored as null.
            var expense = app.SaveForm<ExpenseFormViewModel, Expense>(null, f => { f.Name = "Sueldos"; f.Code = " S1 "; f.Notes = " "; });
            Assert.Equal(("Sueldos", "S1", null), (expense.Account.Name, expense.Account.Code, expense.Account.Notes));

            // Each operator's level is chosen in the edit forms and saved at once.
            app.Main.Navigate<BankFormViewModel>(locked).UserPermissions.Single().SelectedPermissionIndex = 2;
            // Single() requires each form to list exactly one permission row at this point. Level
            // 1 still leaves this bank in the cashier's lists below, while level 2 hides "Banco
            // Oculto" and leaves the expense list empty.
            app.Main.Navigate<BankFormViewModel>(writeOnly).UserPermissions.Single().SelectedPermissionIndex = 1;
            app.Main.Navigate<ExpenseFormViewModel>(expense).UserPermissions.Single().SelectedPermissionIndex = 2;
            // Another admin opening the form reads the levels without saving them again.
            var setBy = Auth.UserId();
            var otherAdmin = new User { Name = "Otra admin", Password = Auth.Hash("secreto123"), Role = UserRole.Admin };
            otherAdmin.Save();
            Auth.Logout(false);
            Auth.ForceLoginAs(otherAdmin, false);
            Assert.Equal(AccountPermissionLevel.Locked, app.Main.Navigate<BankFormViewModel>(locked).UserPermissions.Single().PermissionLevel);
            // This is checked through CreatedByUserId: if the rows had been written again while
            // the second admin was logged in, they would carry that admin's id instead of setBy.
            Assert.All(UserAccountPermissions.All(), p => Assert.Equal(setBy, p.CreatedByUserId));

            Auth.ForceLoginAs(User.Find(cashier.Id));
            // The startup message is sent after the cashier logs in, so anything that reacts to it
            // does so with the cashier as the current user.
            WeakReferenceMessenger.Default.Send(new StartupCompletedMessage());

            var banks = (ConfigBanksViewModel)app.OpenConfig<ConfigBanksViewModel>();
            // Order() makes this comparison independent of how the list is sorted. The selector
            // check below does not sort, so it expects this exact order.
            Assert.Equal(new[] { "Banco Abierto", "Banco Operable" }, banks.ModelsList.Select(b => b.Model.Name).Order());
            Assert.Empty(((ConfigExpensesViewModel)app.OpenConfig<ConfigExpensesViewModel>()).ModelsList);
            var selector = new AccountSelectorViewModel(AccountType.BankAccount);
            selector.Refresh();
            Assert.Equal(new[] { "Banco Abierto", "Banco Operable" }, selector.Items.Select(a => a.Name));

            // Admin-only configuration pages are not offered to the operator.
            var config = app.Main.Navigate<ConfigIndexViewModel>();
            // Navbar entries are identified by page type through IsForPage, so this check does not
            // depend on item labels.
            Assert.DoesNotContain(config.NavbarItems, i => i.IsForPage(typeof(ConfigBusinessViewModel)) || i.IsForPage(typeof(ConfigAssignedCashRegisterViewModel)));
        }
    }
}
