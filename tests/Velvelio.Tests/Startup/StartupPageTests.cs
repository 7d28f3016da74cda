/*
 * Tests each startup page against a fresh database per engine: business name, first administrator,
 * login with disconnect, and workstation registration. Pages are reached by navigating the startup
 * window directly. Results are checked in the database, through Auth, and in messages recorded
 * from WeakReferenceMessenger. One test reads the window's private isConnectedToDatabase field by
 * reflection to see which connection state it decides by while disconnecting.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Startup;
using Velvelio.Licencing;
using Xunit;

namespace Velvelio.Tests.Startup
{
    public class StartupPageTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void BusinessNameIsSetOnFirstStartAndAnEmptyOneIsRefused(string engine)
        {
            using var app = new TestApp();
            app.Connect(engine);
            // A freshly migrated database has an empty business name.
            Assert.Equal("", SharedValue.GetBusinessName());

            var page = app.Startup.Navigate<BusinessNameViewModel>();
            page.CreateCommand.Execute(null);
            Assert.NotEmpty(page.GetErrors(nameof(page.BusinessName)));
            // The validation error stops the save, so no value exists under that key.
            Assert.Null(SharedValue.Find("BUSINESS_NAME"));

            page.BusinessName = "Librería Central";
            page.CreateCommand.Execute(null);
            // The cache is cleared so the read below comes from the database rather than a cached
            // value.
            SharedValue.ClearCache();
            Assert.Equal("Librería Central", SharedValue.GetBusinessName());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void FirstAdministratorFollowsThePasswordRulesAndIsLoggedIn(string engine)
        {
            using var app = new TestApp();
            app.Connect(engine);
            var logins = new List<LoginMessage>();
            WeakReferenceMessenger.Default.Register<LoginMessage>(logins, (_, m) => logins.Add(m));

            var page = app.Startup.Navigate<FirstUserCreateViewModel>();
            page.Name = "Ana Gómez";
            // Five characters, below the 8 to 64 allowed.
            page.Password = "corta";
            page.PasswordConfirm = "corta";
            page.SaveCommand.Execute(null);
            // The exact text, trailing space included, must be among the password errors.
            Assert.Contains("Debe contener entre 8 y 64 caracteres. ", page.GetErrors(nameof(page.Password)).Select(e => e.ErrorMessage));

            // Changing the password checks the confirmation again.
            page.Password = "segura123";
            Assert.Contains("Las contraseñas no coinciden", page.GetErrors(nameof(page.PasswordConfirm)).Select(e => e.ErrorMessage));
            page.SaveCommand.Execute(null);
            Assert.Contains("Las contraseñas no coinciden", page.GetErrors(nameof(page.PasswordConfirm)).Select(e => e.ErrorMessage));
            // With the mismatch still present, saving creates no user.
            Assert.Empty(User.All());

            page.PasswordConfirm = "segura123";
            page.SaveCommand.Execute(null);
            var admin = Assert.Single(User.All());
            Assert.Equal(("Ana Gómez", UserRole.Admin), (admin.Name, admin.Role));
            Assert.True(Auth.VerifyPassword(admin, "segura123"));
            Assert.Equal(admin.Id, Auth.UserId());
            Assert.Equal(admin.Id, Assert.Single(logins).User.Id);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public async Task LoginRefusesAWrongPasswordStampsTheRightOneAndDisconnectForgetsTheDatabase(string engine)
        {
            using var app = new TestApp();
            var connectionService = app.Connect(engine);
            connectionService.SaveConnectionInfo();
            var user = app.LogIn();
            Auth.Logout(false);
            var logins = new List<LoginMessage>();
            WeakReferenceMessenger.Default.Register<LoginMessage>(logins, (_, m) => logins.Add(m));

            var page = app.Startup.Navigate<LoginViewModel>();
            // The login page preselects the single user just created.
            Assert.Equal(user.Id, page.User.Model.Id);
            page.Password = "incorrecta";
            await page.LoginCommand.ExecuteAsync(null);
            Assert.Equal("La contraseña introducida es incorrecta.", Assert.Single(app.Dialogs.Shown).Message);
            Assert.False(Auth.IsAuthenticated());
            Assert.Empty(logins);

            // One second of margin on each side allows for clock resolution around the login
            // stamp.
            var before = DateTime.Now.AddSeconds(-1);
            page.Password = "secreto123";
            await page.LoginCommand.ExecuteAsync(null);
            Assert.Equal(user.Id, Assert.Single(logins).User.Id);
            Assert.InRange(User.Find(user.Id).LastLoginAt.Value, before, DateTime.Now.AddSeconds(1));

            // Disconnecting forgets the connection, here and in the settings file, so the start
            // goes back to the connection form.
            Auth.Logout(false);
            page = app.Startup.Navigate<LoginViewModel>();
            page.DisconnectFromDatabaseCommand.Execute(null);
            // Disconnecting asks first; Answer defaults to true, so it goes ahead.
            Assert.Equal("ask", app.Dialogs.Shown.Last().Kind);
            Assert.Null(connectionService.ConnectionInfo);
            Assert.Null(new SettingsService(app.SettingsPath).Load());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public async Task DisconnectingFromTheLoginPageAfterTheStatusPageLeavesTheDatabaseUnchecked(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine).LogoutCommand.Execute(null);
            // The licence stand-in refuses every file, so Start stops at the licence page: the
            // pages behind it are opened as Start opens them, and the flag it decides by is read.
            await app.Startup.Navigate<DbConnectionStatusViewModel>().ConnectToServerCommand.ExecuteAsync(null);
            // The field is private and looked up by name. If it is renamed, GetField returns null
            // and GetValue throws, failing the test.
            var isConnected = typeof(StartupViewModel).GetField("isConnectedToDatabase", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)isConnected.GetValue(app.Startup));

            // Each page Start shows while disconnecting is decided with the connection unchecked.
            var login = app.Startup.Navigate<LoginViewModel>();
            var flags = new List<bool>();
            // Each property change of the window records the flag at that moment. Disconnecting
            // must raise exactly two changes, both while the flag is false.
            app.Startup.PropertyChanged += (_, _) => flags.Add((bool)isConnected.GetValue(app.Startup));
            login.DisconnectFromDatabaseCommand.Execute(null);
            Assert.Equal(new[] { false, false }, flags);

            // Connected again so that the test database is removed on dispose.
            app.Get<ConnectionService>().ConnectionInfo = app.ConnectionInfo;
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ThisComputerIsRegisteredAsAWorkstationWithACashRegister(string engine)
        {
            using var app = new TestApp();
            app.Connect(engine);
            app.LogIn();
            var changes = new List<EntityChangedMessage<Workstation>>();
            WeakReferenceMessenger.Default.Register<EntityChangedMessage<Workstation>>(changes, (_, m) => changes.Add(m));

            var page = app.Startup.Navigate<WorkstationCreateViewModel>();
            page.CreateCommand.Execute(null);
            // An empty name gives an error and saves no workstation.
            Assert.NotEmpty(page.GetErrors(nameof(page.WorkstationName)));
            Assert.Empty(Workstation.All());

            page.WorkstationName = "Mostrador";
            page.CreateCommand.Execute(null);
            var workstation = Assert.Single(Workstation.All());
            // The workstation is saved with the device id from the licensing library and this
            // machine's host name.
            Assert.Equal(("Mostrador", VelvelioLicenceService.GetDeviceId(), Environment.MachineName),
                (workstation.Name, workstation.DeviceId, workstation.HostName));
            var change = Assert.Single(changes);
            // Exactly one Created message is sent, for the new workstation's id.
            Assert.Equal((EntityChangeType.Created, workstation.Id), (change.ChangeType, change.Entity.Id));

            // As the start goes on once the workstation is found: one cash register, also on rerun.
            Assert.True(app.Get<WorkstationService>().TryGetWorkstation(out var found));
            CashRegister.EnsureAtLeastOneCashRegisterExists(found);
            // The second call must not add another register.
            CashRegister.EnsureAtLeastOneCashRegisterExists(found);
            Assert.Single(CashRegister.All());
        }
    }
}
