/*
 * Drives the startup connection pages for each test database engine, with TestApp recording
 * dialogs and answering questions through its Answer flag. The first test fills the form and
 * connects. It lets the status page connect, create and migrate, then checks that a second
 * ConnectionService reading the same settings file restores the choice. The second test feeds the
 * status page three cases in turn: a connection that fails, a missing MySQL database the user
 * declines to create, and a database asking for a newer client. In each case the window returns to
 * the form and no settings are saved.
 */
using System.Data;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Startup;
using Velvelio.App.ViewModels.Startup.Database;
using Velvelio.Database;
using Xunit;

namespace Velvelio.Tests.Startup
{
    public class ConnectionTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public async Task ChosenDatabaseIsConnectedSavedAndRestoredAtTheNextStart(string engine)
        {
            using var app = new TestApp();
            var info = TestApp.NewConnectionInfo(engine);
            var changes = new List<ConnectionInfoChangedMessage>();
            // WeakReferenceMessenger holds recipients weakly; the list is the recipient and stays
            // referenced by the local for the whole test, so the handler keeps receiving.
            WeakReferenceMessenger.Default.Register<ConnectionInfoChangedMessage>(changes, (_, m) => changes.Add(m));

            var form = app.Startup.Navigate<DbConnectionFormViewModel>();
            form.Driver = DatabaseDriverViewModel.Find(info.Driver);
            // The chosen driver decides the form type: SQLite gets the file-path form, any other
            // driver the server form cast below.
            if (form.Form is SqliteForm sqlite)
            {
                sqlite.Path = "otra.db";
                // Reset is checked first: after typing another path, Reset must bring back the
                // default path. Then Browse takes the path that the test dialog service returns.
                sqlite.ResetCommand.Execute(null);
                Assert.Equal(Constants.DefaultSqlitePath, sqlite.Path);
                app.Dialogs.FilePath = info.Path;
                sqlite.BrowseCommand.Execute(null);
            }
            else
            {
                var standard = (StandardForm)form.Form;
                standard.Server = info.Server;
                // ConnectionInfo holds the port as a number while the form field is text, hence
                // ToString.
                standard.Port = info.Port.ToString();
                standard.Username = info.Username;
                standard.Password = info.Password;
                standard.Database = info.Database;
            }
            form.ConnectCommand.Execute(null);
            // Exactly one change message must have been sent. Assert.Equivalent compares its new
            // value with the expected info member by member, not by reference.
            Assert.Equivalent(info, Assert.Single(changes).NewValue);

            // A missing MySQL database is offered and created; SQLite creates its file itself.
            var status = Assert.IsType<DbConnectionStatusViewModel>(app.Startup.CurrentPage);
            await status.ConnectToServerCommand.ExecuteAsync(null);
            // SQLite asks nothing. MySQL asks exactly once, and the dialog's Answer defaults to
            // true, so the offer is accepted.
            Assert.Equal(engine == "sqlite" ? 0 : 1, app.Dialogs.Shown.Count(s => s.Kind == "ask"));
            Assert.DoesNotContain(app.Dialogs.Shown, s => s.Kind == "error");
            // Both checks read the migrated database: the minimum client version value and exactly
            // one adjustments account.
            Assert.Equal("6.0.0", SharedValue.GetClientMinVersion());
            Assert.Single(Account.Where(nameof(Account.Type), AccountType.AdjustmentsAccount).Get());
            if (engine == "sqlite")
            {
                Assert.Equal(ConnectionState.Open, DB.Connection().Connection.State);
            }

            // The next start reads the settings file again and restores the choice.
            var factory = DB.Connection();
            // A new ConnectionService over a new SettingsService on the same path can only know
            // what was written to disk, so this checks persistence rather than in-memory state.
            var next = new ConnectionService(new SettingsService(app.SettingsPath));
            next.RestoreConnectionInfo();
            Assert.Equivalent(info, next.ConnectionInfo);
            DB.RegisterConnection("velvelio", factory);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public async Task ConnectShowsTheErrorAsksBeforeCreatingAndRefusesATooOldClient(string engine)
        {
            using var app = new TestApp();
            var connectionService = app.Get<ConnectionService>();
            var wrong = TestApp.NewConnectionInfo(engine);
            if (engine == "sqlite")
            {
                // A path under a folder that doesn't exist makes SQLite fail; MySQL is made to
                // fail with a wrong password instead.
                wrong.Path = Path.Combine(app.Folder, "no-existe", "zenrovel.db");
            }
            else
            {
                wrong.Password = "incorrecta";
            }
            connectionService.ConnectionInfo = wrong;
            var status = app.Startup.Navigate<DbConnectionStatusViewModel>();
            await status.ConnectToServerCommand.ExecuteAsync(null);

            Assert.Equal("No se puede conectar", status.StatusText);
            Assert.Equal(("error", "Error conectando al servidor de base de datos"), (app.Dialogs.Shown.Single().Kind, app.Dialogs.Shown.Single().Title));
            Assert.IsType<DbConnectionFormViewModel>(app.Startup.CurrentPage);
            // Load returning null shows the failed connection wrote no settings file entry.
            Assert.Null(new SettingsService(app.SettingsPath).Load());

            if (engine != "sqlite")
            {
                // Declining to create a missing database goes back to the form without creating it.
                connectionService.ConnectionInfo = TestApp.NewConnectionInfo(engine);
                app.Dialogs.Answer = false;
                await app.Startup.Navigate<DbConnectionStatusViewModel>().ConnectToServerCommand.ExecuteAsync(null);
                Assert.Equal("ask", app.Dialogs.Shown.Last().Kind);
                Assert.False(DB.Connection().Schema().DatabaseExists(connectionService.ConnectionInfo.Database));
                Assert.IsType<DbConnectionFormViewModel>(app.Startup.CurrentPage);
            }

            // A database that asks for a newer client is refused and the download page is opened;
            // a stand-in opener on PATH records it, so nothing leaves this machine.
            app.Connect(engine);
            SharedValue.UpdateClientMinVersion("99.0.0");
            var opener = Path.Combine(app.Folder, "xdg-open");
            var opened = Path.Combine(app.Folder, "abierto.txt");
            // The script named xdg-open writes its first argument, the opened address, into the
            // output file.
            File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
            // The shell won't run the script without the execute bit. File.SetUnixFileMode is not
            // supported on Windows, so this test needs a Unix system.
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is replaced by the temp folder alone, and restored in finally even if the
            // command throws, so later tests keep the real PATH.
            Environment.SetEnvironmentVariable("PATH", app.Folder);
            try
            {
                await app.Startup.Navigate<DbConnectionStatusViewModel>().ConnectToServerCommand.ExecuteAsync(null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal("Versión de ZenroVel no compatible", app.Dialogs.Shown.Last().Title);
            Assert.Contains("(v99.0.0)", app.Dialogs.Shown.Last().Message);
            // The file is polled for up to 10 seconds until it holds non-blank text, since the
            // script runs as a separate process.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(opened) && File.ReadAllText(opened).Trim() != "", 10000));
            Assert.Equal(Constants.WebsiteDownloadUrl, File.ReadAllText(opened).Trim());
            Assert.IsType<DbConnectionFormViewModel>(app.Startup.CurrentPage);
            Assert.Null(new SettingsService(app.SettingsPath).Load());
        }
    }
}
