using CommunityToolkit.Mvvm.Messaging;
using MySql.Data.MySqlClient;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using Velvelio.App.ViewModels.Startup;
using Xunit;

namespace Velvelio.Tests.Config
{
    public class ConfigPagesTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AssigningACashRegisterIsSavedAnnouncedAndFollowedByGetCurrent(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            var workstation = app.RegisterWorkstation();
            var second = CashRegister.CreateNewModel("Caja 2", 0);
            AssignedCashRegisterChangedMessage sent = null;
            // The handler is registered before the change, so the message it captures can be
            // checked for both the old and the new register.
            WeakReferenceMessenger.Default.Register<AssignedCashRegisterChangedMessage>(this, (_, m) => sent = m);

            var page = (ConfigAssignedCashRegisterViewModel)app.OpenConfig<ConfigAssignedCashRegisterViewModel>();
            // Setting the cell's SelectedCashRegister is enough to save the assignment; no save
            // command runs.
            var cell = page.GetCashRegister(Auth.User(), workstation);
            Assert.Equal("Caja principal", cell.SelectedCashRegister.Name);
            cell.SelectedCashRegister = page.CashRegisters.Single(c => c.Name == "Caja 2");

            // Single() requires exactly one assignment row after the change.
            var assignment = AssignedCashRegister.NewQuery().Get().Single();
            Assert.Equal((Auth.UserId(), workstation.Id, second.Id), (assignment.UserId, assignment.WorkstationId, assignment.CashRegisterId));
            Assert.Equal(("Caja principal", "Caja 2"), (sent.OldCashRegister.Name, sent.NewCashRegister.Name));
            // GetCurrent follows the new assignment at once for the logged-in user on this
            // workstation.
            Assert.Equal(second.Id, CashRegister.GetCurrent().Id);

            // The first entry, "(Sin Asignar)", takes the assignment away.
            page.GetCashRegister(Auth.User(), workstation).SelectedCashRegister = page.CashRegisters.First();
            // Choosing the first entry leaves zero assignment rows, and GetCurrent then returns
            // null.
            Assert.Equal(0, AssignedCashRegister.NewQuery().Count<int>());
            Assert.Null(CashRegister.GetCurrent());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void TheBusinessNameChangesEverywhere(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);

            var page = (ConfigBusinessViewModel)app.OpenConfig<ConfigBusinessViewModel>();
            // Save stays disabled until the business name has been changed.
            Assert.False(page.SaveCommand.CanExecute(null));
            page.BusinessName = " Gestoría Norte ";
            page.SaveCommand.Execute(null);

            // Clearing the cache makes the next read come from storage, which shows the trimmed
            // name was saved, not only cached.
            SharedValue.ClearCache();
            Assert.Equal("Gestoría Norte", SharedValue.GetBusinessName());
            // The main window's BusinessName also shows the new value.
            Assert.Equal("Gestoría Norte", app.Main.BusinessName);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DemotingYourselfTakesTheAdminItemsOffTheOpenMenu(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            // Another admin is saved first, so the logged-in user is not the only admin when they
            // demote themselves.
            new User { Name = "Otra administradora", Password = Auth.Hash("secreto123"), Role = UserRole.Admin }.Save();
            var config = app.Main.Navigate<ConfigIndexViewModel>();
            var changed = new List<string>();
            // Collects the property names raised by the index page that is already open, to show
            // that it reports a change to NavbarItems.
            config.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            app.SaveForm<UserProfileFormViewModel, User>(null, f => f.Role = RoleViewModel.Find(UserRole.Supervisor));
            Assert.Contains(nameof(config.NavbarItems), changed);
            Assert.DoesNotContain(config.NavbarItems, i => i.IsForPage(typeof(ConfigBusinessViewModel)));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DisconnectingLeavesTheDatabaseAndLogsOut(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);

            var page = (ConfigDatabaseViewModel)app.OpenConfig<ConfigDatabaseViewModel>();
            page.DisconnectFromDatabaseCommand.Execute(null);

            // After the disconnect, the connection info and the saved settings are both cleared,
            // the user is logged out, and the startup window is shown.
            Assert.Null(app.Get<ConnectionService>().ConnectionInfo);
            Assert.Null(app.Get<SettingsService>().Load());
            Assert.False(Auth.IsLoggedIn);
            Assert.IsType<StartupViewModel>(app.CurrentWindow);

            // Connected again so that the test database is removed on dispose.
            app.Get<ConnectionService>().ConnectionInfo = app.ConnectionInfo;
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void TheDatabaseIsDroppedOnlyAfterTypingBorrar(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            DatabaseDropConfirmViewModel popup = null;
            // The popup is captured from the ShowPopUpWindowMessage that the drop command sends.
            // The cast requires that popup to be a DatabaseDropConfirmViewModel.
            WeakReferenceMessenger.Default.Register<ShowPopUpWindowMessage>(this, (_, m) => popup = (DatabaseDropConfirmViewModel)m.ViewModel);

            var page = (ConfigDatabaseViewModel)app.OpenConfig<ConfigDatabaseViewModel>();
            page.DropDatabaseCommand.Execute(null);
            // A prefix of the safe word leaves Confirm disabled; only the full "borrar" enables
            // it.
            popup.SafeWord = "borra";
            Assert.False(popup.ConfirmCommand.CanExecute(null));
            popup.SafeWord = "borrar";
            popup.ConfirmCommand.Execute(null);

            // For SQLite the drop is checked by the database file no longer existing. For the
            // other engine, opening a new connection with the same settings is expected to throw
            // MySqlException.
            if (engine == "sqlite")
            {
                Assert.False(File.Exists(app.ConnectionInfo.Path));
            }
            else
            {
                Assert.Throws<MySqlException>(() => app.ConnectionInfo.MakeDbConnection().Open());
            }
            Assert.Null(app.Get<ConnectionService>().ConnectionInfo);
            // The last dialog shown must be of kind "success".
            Assert.Equal("success", app.Dialogs.Shown.Last().Kind);
            Assert.IsType<StartupViewModel>(app.CurrentWindow);
        }
    }
}
