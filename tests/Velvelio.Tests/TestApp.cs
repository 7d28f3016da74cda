/*
 * Hosts the program's view models without a UI for tests. A static forwarding provider is given to
 * Ioc.Default once, and each TestApp builds its own services and points the forwarder at them.
 * Dialogs, printing and clipboard go to recording test classes, and settings and licence files
 * live in a per-instance temp folder. Connect, LogIn, RegisterWorkstation and StartMain walk
 * startup's steps in its order. Dispose deactivates the windows and resets the messenger, Auth,
 * cached shared values and registered connection, then removes the database and folder. Those are
 * static, so two live TestApp instances would share them.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.App.Services.Printing;
using Velvelio.App.ViewModels;
using Velvelio.App.ViewModels.Main;
using Velvelio.App.ViewModels.Startup;
using Velvelio.Database;

namespace Velvelio.Tests
{
    /// <summary>
    /// The program's services joined as App.SetupServices joins them, with dialogs, clipboard and
    /// printing answered by the test, settings and licence files in a temp folder, and
    /// INavigationService routed to the current window's view model as App routes it.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        /// <summary>
        /// Shared by every TestApp; its Current is the provider of the most recently constructed
        /// instance.
        /// </summary>
        private static readonly ForwardingServiceProvider provider = new();

        static TestApp()
        {
            // Ioc.Default can be configured once per process; each TestApp swaps what it forwards to.
            Ioc.Default.ConfigureServices(provider);
            // As App's exception handling: without a token nothing is reported off this machine.
            RollbarService.ConfigureRollbar();
        }

        /// <summary>
        /// A new Guid in N format gives each instance its own folder name.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), $"velvelio-app-{Guid.NewGuid():N}");
        public string SettingsPath => Path.Combine(Folder, "settings.json");
        public TestDialogService Dialogs { get; } = new();
        public TestPrintService Printer { get; } = new();
        public TestClipboardService Clipboard { get; } = new();
        public ServiceProvider Services { get; }
        public AppViewModel AppViewModel { get; }
        public ConnectionInfo ConnectionInfo { get; private set; }

        public TestApp()
        {
            Directory.CreateDirectory(Folder);
            // Registrations left by an earlier test are dropped before this AppViewModel registers
            // its own.
            WeakReferenceMessenger.Default.Reset();

            ServiceCollection services = new();
            services.AddSingleton<IDialogService>(Dialogs);
            services.AddSingleton<ConnectionService>();
            services.AddSingleton<WorkstationService>();
            services.AddSingleton<IClipboardService>(Clipboard);
            services.AddSingleton<IPrintService>(Printer);
            // A factory so the licence paths point inside this instance's Folder.
            services.AddSingleton<LicenceService>((_) => new()
            {
                LicencePath = Path.Combine(Folder, "licence.lic"),
                PreviousLicencePath = Path.Combine(Folder, "licence.previous.lic"),
            });
            // One SettingsService instance serves both registrations, so connection info and
            // preferences go to the same file.
            var settingsService = new SettingsService(SettingsPath);
            services.AddSingleton<IStore<ConnectionInfo>>(settingsService);
            services.AddSingleton<SettingsService>(settingsService);
            var router = new WindowRouter(this);
            // Registered as transient, yet every resolve returns the same router.
            services.AddTransient<INavigationService>((_) => router);
            Services = services.BuildServiceProvider();
            // Set before creating AppViewModel, which resolves its services through Ioc.Default
            // and so through this forwarder.
            provider.Current = Services;

            AppViewModel = ActivatorUtilities.CreateInstance<AppViewModel>(Ioc.Default);
            // As App.OnStartup: the licence is checked and the startup window comes up.
            AppViewModel.IsActive = true;
        }

        public T Get<T>() => Services.GetRequiredService<T>();

        public INavigationService CurrentWindow => AppViewModel.CurrentWindow;
        /// <summary>
        /// These casts throw if the current window is the other kind, e.g. Main before
        /// StartupCompletedMessage has been sent.
        /// </summary>
        public StartupViewModel Startup => (StartupViewModel)AppViewModel.CurrentWindow;
        public MainViewModel Main => (MainViewModel)AppViewModel.CurrentWindow;

        /// <summary>
        /// A connection to a fresh database of the engine, set on the program's ConnectionService
        /// and prepared the way DbConnectionStatusViewModel prepares it: connect, create, migrate.
        /// </summary>
        public ConnectionService Connect(string engine)
        {
            ConnectionInfo = NewConnectionInfo(engine);
            var connectionService = Get<ConnectionService>();
            connectionService.ConnectionInfo = ConnectionInfo;
            // A failed connect is followed by an attempt to create the database. If creating
            // fails, that exception is thrown. Migrations run in either case, and their failure is
            // thrown too.
            if (!connectionService.TryToConnectToDatabase(out var e))
            {
                if (!connectionService.TryToCreateDatabase(out e)) throw e;
            }
            if (!connectionService.TryToRunMigrations(out e)) throw e;
            return connectionService;
        }

        public static ConnectionInfo NewConnectionInfo(string engine)
        {
            if (engine == "sqlite")
            {
                return new ConnectionInfo
                {
                    Driver = DatabaseDriver.Sqlite,
                    Path = Path.Combine(Path.GetTempPath(), $"velvelio-app-{Guid.NewGuid():N}.db"),
                };
            }
            return new ConnectionInfo
            {
                Driver = DatabaseDriver.MySql,
                Server = Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_HOST") ?? "127.0.0.1",
                Port = uint.Parse(Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_PORT") ?? "3306"),
                Username = Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_USER") ?? "velvelio",
                Password = Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_PASSWORD") ?? "velvelio",
                Database = $"velvelio_app_{Guid.NewGuid():N}",
            };
        }

        /// <summary>
        /// A saved user of the role, logged in through Auth.
        /// </summary>
        public User LogIn(UserRole role = UserRole.Admin, string name = null)
        {
            // The [..20] applies only to the generated name, so a given name is kept whole. For
            // Admin this gives "Admin " plus 14 hex digits, 20 characters. Every user gets the
            // same password, which the login tests type.
            var user = new User { Name = name ?? $"{role} {Guid.NewGuid():N}"[..20], Password = Auth.Hash("secreto123"), Role = role };
            user.Save();
            // The user becomes current without going through the login page.
            Auth.ForceLoginAs(user);
            return user;
        }

        /// <summary>
        /// This computer registered as a workstation, with a cash register, as startup leaves it.
        /// </summary>
        public Workstation RegisterWorkstation(string name = "Caja de pruebas")
        {
            var workstationService = Get<WorkstationService>();
            // A workstation is only created when none is found for this device.
            if (!workstationService.TryGetWorkstation(out var workstation))
            {
                workstationService.CreateWorkstationForCurrentDevice(name);
                workstation = workstationService.GetWorkstation();
            }
            // Called in both cases, so an existing workstation also ends up with a cash register.
            CashRegister.EnsureAtLeastOneCashRegisterExists(workstation);
            return workstation;
        }

        /// <summary>
        /// Connected, logged in, registered and in the main window: where startup ends once its
        /// licence check has passed.
        /// </summary>
        public MainViewModel StartMain(string engine, UserRole role = UserRole.Admin)
        {
            Connect(engine);
            // Each step writes directly what the matching startup page would have saved.
            SharedValue.Save("BUSINESS_NAME", "Comercio de pruebas");
            LogIn(role);
            RegisterWorkstation();
            // The completed message makes the app switch to the main window that Main reads.
            WeakReferenceMessenger.Default.Send(new Velvelio.App.Messages.StartupCompletedMessage());
            return Main;
        }

        /// <summary>
        /// Forwards navigation to the current window, as App does.
        /// </summary>
        private sealed class WindowRouter(TestApp app) : INavigationService
        {
            /// <summary>
            /// The window is read at each call, so navigation reaches whichever window is current,
            /// startup or main.
            /// </summary>
            public T Navigate<T>(object argument = null, NavigationRoutingMode? routingMode = null) where T : class, INavigationPage
                => app.AppViewModel.CurrentWindow.Navigate<T>(argument, routingMode);

            public void Close(INavigationPage page, bool? result = null)
                => app.AppViewModel.CurrentWindow.Close(page, result);

            public NavigationRoutingMode RoutingMode
            {
                get => app.AppViewModel.CurrentWindow.RoutingMode;
                set => app.AppViewModel.CurrentWindow.RoutingMode = value;
            }
        }

        public void Dispose()
        {
            // The current window is deactivated before the messenger is reset, so it stops
            // receiving messages.
            if (AppViewModel.CurrentWindow is CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient window)
                window.IsActive = false;
            AppViewModel.IsActive = false;
            WeakReferenceMessenger.Default.Reset();
            Auth.Logout(false);
            SharedValue.ClearCache();

            // Falls back to the info set by Connect when the service no longer holds one, as after
            // a disconnect.
            var info = Get<ConnectionService>().ConnectionInfo ?? ConnectionInfo;
            if (info != null && DB.DefaultConnection != null)
            {
                if (info.Driver == DatabaseDriver.MySql)
                {
                    // A MySqlException is swallowed so the rest of the cleanup still runs.
                    try { DB.Connection().ExecuteRaw($"DROP DATABASE IF EXISTS `{info.Database}`;"); } catch (MySqlException) { }
                }
                // The connection is closed before the SQLite file is deleted below.
                DB.Connection().Connection.Dispose();
            }
            DB.UnregisterConnection("velvelio");
            DB.DefaultConnection = null;
            // Pooled SQLite connections keep the file open, so the pools are cleared before
            // deleting it.
            SqliteConnection.ClearAllPools();
            // Both paths are deleted because a test may have swapped connection info; File.Delete
            // does not throw for a missing file.
            if (info?.Path != null) File.Delete(info.Path);
            if (ConnectionInfo?.Path != null) File.Delete(ConnectionInfo.Path);
            Services.Dispose();
            Directory.Delete(Folder, true);
        }

        private sealed class ForwardingServiceProvider : IServiceProvider
        {
            public IServiceProvider Current { get; set; }
            /// <summary>
            /// With no Current, every service resolves to null.
            /// </summary>
            public object GetService(Type serviceType) => Current?.GetService(serviceType);
        }
    }

    /// <summary>
    /// Dialogs answered by the test: questions get <see cref="Answer"/>, file dialogs get
    /// <see cref="FilePath"/>; everything shown is kept in <see cref="Shown"/>.
    /// </summary>
    public class TestDialogService : IDialogService
    {
        /// <summary>
        /// Every dialog is recorded in order; tests read Single or Last.
        /// </summary>
        public List<(string Kind, string Message, string Title)> Shown { get; } = new();
        /// <summary>
        /// Defaults to true, so questions are accepted unless a test sets false.
        /// </summary>
        public bool Answer { get; set; } = true;
        public string FilePath { get; set; }

        public void ShowSuccess(string message, string title) => Shown.Add(("success", message, title));
        public void ShowError(string message, string title) => Shown.Add(("error", message, title));
        public void ShowInfo(string message, string title) => Shown.Add(("info", message, title));
        public void ShowWarning(string message, string title) => Shown.Add(("warning", message, title));

        public bool Ask(string question, string title)
        {
            Shown.Add(("ask", question, title));
            return Answer;
        }

        public bool GetOpenFileDialog(string title, string filter, out string path)
        {
            path = FilePath;
            // A null FilePath makes both file dialogs return false, as a cancelled dialog would.
            return path != null;
        }

        public bool GetSaveFileDialog(string title, string filter, string defaultFileName, out string path)
        {
            path = FilePath;
            return path != null;
        }
    }

    public class TestPrintService : IPrintService
    {
        /// <summary>
        /// Keeps the bytes and file name of each print request.
        /// </summary>
        public List<(byte[] Document, string FileName)> Printed { get; } = new();
        public void Print(byte[] document, string filename) => Printed.Add((document, filename));
    }

    public class TestClipboardService : IClipboardService
    {
        public string Text { get; private set; }
        /// <summary>
        /// Both copies overwrite Text, so only the last copy is kept.
        /// </summary>
        public void CopyCsvToClipboard(string csv) => Text = csv;
        public void CopyStringToClipboard(string text) => Text = text;
    }
}
