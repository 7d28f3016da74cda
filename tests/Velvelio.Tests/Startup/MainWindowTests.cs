/*
 * Tests the main window first as a cashier: first-page dashboard, a second tab, and navbar
 * navigation stacking pages. It then covers going back, the debug page, closing a tab, and logout
 * to the startup window, then an admin's navbar. The second test chooses the automatic theme. It
 * checks the theme message, the preference saved in the settings file under the user's id, and the
 * preference found again for the user who logs back in.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Main;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.ViewModels.Startup;
using Xunit;

namespace Velvelio.Tests.Startup
{
    public class MainWindowTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void MainWindowOpensTabsNavigatesAndListsOnlyWhatTheRoleMaySee(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine, UserRole.Cashier);
            // InitializeFirstPage fills the single tab with the dashboard.
            main.InitializeFirstPage();
            Assert.IsType<DashboardViewModel>(Assert.Single(main.Tabs).Page);
            // The cashier's navbar has no business status item.
            Assert.DoesNotContain(main.Navbar.NavbarItemsList, i => i.IsForPage(typeof(BusinessStatusViewModel)));

            main.OpenNewTabCommand.Execute(null);
            Assert.Equal(2, main.Tabs.Count);
            // Selecting a navbar item navigates the selected tab, so its Count of 2 is the
            // dashboard plus the clients page stacked on it.
            main.Navbar.SelectedNavbarItem = main.Navbar.NavbarItemsList.Single(i => i.IsForPage(typeof(ClientsMasterViewModel)));
            var clients = Assert.IsType<ClientsMasterViewModel>(main.SelectedTab.Page);
            Assert.Equal(2, main.SelectedTab.Count);
            // A page pushed on a tab listens to messages until it is popped.
            Assert.True(clients.IsActive);
            main.GoPreviousPageCommand.Execute(null);
            Assert.False(clients.IsActive);
            Assert.IsType<DashboardViewModel>(main.SelectedTab.Page);
            // With only the dashboard left on the tab, going back is disabled.
            Assert.False(main.GoPreviousPageCommand.CanExecute(null));

            main.OpenDebugPageCommand.Execute(null);
            Assert.IsType<DebugViewModel>(main.SelectedTab.Page);
            // Closing the tab that holds the debug page leaves only the first tab.
            main.CloseCurrentTabCommand.Execute(null);
            Assert.IsType<DashboardViewModel>(Assert.Single(main.Tabs).Page);

            main.LogoutCommand.Execute(null);
            Assert.IsType<StartupViewModel>(app.CurrentWindow);
            Assert.False(Auth.IsAuthenticated());

            // An administrator's main window lists the business status too.
            app.LogIn(UserRole.Admin);
            // StartupCompletedMessage is sent by hand, as StartMain does, so the app brings up the
            // main window that app.Main reads.
            WeakReferenceMessenger.Default.Send(new StartupCompletedMessage());
            Assert.Contains(app.Main.Navbar.NavbarItemsList, i => i.IsForPage(typeof(BusinessStatusViewModel)));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public async Task ThemeIsSavedPerUserAndReadForTheUserThatLogsIn(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            var user = Auth.User();
            var themes = new List<ThemeChangedMessage>();
            WeakReferenceMessenger.Default.Register<ThemeChangedMessage>(themes, (_, m) => themes.Add(m));

            var page = main.Navigate<ConfigInterfaceViewModel>();
            // A user with no saved preference starts on the light theme.
            Assert.True(page.LightThemeIsEnabled);
            page.SetAutoThemeCommand.Execute(null);
            Assert.Equal(ZenroVelTheme.Automatic, Assert.Single(themes).Theme);
            // A new SettingsService reading the file shows the theme was written to disk under
            // this user's id.
            Assert.Equal(ZenroVelTheme.Automatic, new SettingsService(app.SettingsPath).Preferences.GetOrNewUserPrefs(user.Id).Theme);

            // App applies the theme of the user named by LoginMessage, read from SettingsService.
            main.LogoutCommand.Execute(null);
            var logins = new List<LoginMessage>();
            WeakReferenceMessenger.Default.Register<LoginMessage>(logins, (_, m) => logins.Add(m));
            var login = app.Startup.Navigate<LoginViewModel>();
            // StartMain's LogIn gave the user this password, so the login succeeds.
            login.Password = "secreto123";
            await login.LoginCommand.ExecuteAsync(null);
            var loggedIn = Assert.Single(logins).User;
            Assert.Equal(ZenroVelTheme.Automatic, app.Get<SettingsService>().Preferences.GetOrNewUserPrefs(loggedIn.Id).Theme);
        }
    }
}
