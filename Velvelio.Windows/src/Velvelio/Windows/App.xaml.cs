using Velvelio.App.Logging;
using Velvelio.App.Messages;
using Velvelio.App.Services;
using Velvelio.App.Navigation;
using Velvelio.App.Services.Licence;
using Velvelio.App.Services.Printing;

using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using Velvelio.App.Exceptions;
using Velvelio.App.ViewModels;
using Velvelio.App.ViewModels.Main;
using Velvelio.App.ViewModels.Startup;
using Velvelio.Windows.Views.Main;
using Velvelio.Windows.Views.Startup;

namespace Velvelio.Windows
{
    public partial class App
        : Application,
        IRecipient<ChangeWindowMessage>, INavigationService, 
        IRecipient<ThemeChangedMessage>, 
        IRecipient<LoginMessage>, IRecipient<LogoutMessage>
    {
        private readonly AppViewModel appViewModel;
        private DispatcherTimer timerCheckLicence;

        public bool IsChangingWindow { get; private set; } = false;

        new public static App Current => (App)Application.Current;

        public App()
        {
            SetupExceptionHandling();
            SetupCulture();
            SetupServices();

            WeakReferenceMessenger.Default.RegisterAll(this);

            appViewModel = ActivatorUtilities.CreateInstance<AppViewModel>(Ioc.Default);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Register this event to all buttons, so they
            // can handle the middle click for opening them a new tab and set its context
            // menu to show said options too
            EventManager.RegisterClassHandler(
                typeof(ButtonBase), UIElement.MouseUpEvent,
                new MouseButtonEventHandler(ButtonBase_MouseUp));

            // Activating the view model lets it register for its own messages.
            appViewModel.IsActive = true;
            base.OnStartup(e);
        }

        public NavigationRoutingMode RoutingMode
        {
            get { return appViewModel.CurrentWindow.RoutingMode; }
            set { appViewModel.CurrentWindow.RoutingMode = value; }
        }

        #region Controls

        private static void ButtonBase_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ButtonBase btn) return;

            if (e.ButtonState != MouseButtonState.Released) return;

            // A button without a command has nothing to reopen in a tab, so it gets no menu.
            if (btn.Command == null) return;

            if (e.ChangedButton == MouseButton.Middle)
                SimulateMiddleClickOpenNewTab(btn);
            else if (e.ChangedButton == MouseButton.Right)
            {
                var newTab = new MenuItem
                {
                    Header = "Abrir en nueva pestaña"
                };
                newTab.Click += (s, args) => SimulateMiddleClickOpenNewTab(btn);

                var menu = new ContextMenu();
                menu.Items.Add(newTab);
                // This replaces the button's ContextMenu on every right-button release.
                btn.ContextMenu = menu;
            }
        }

        /// <summary>
        /// Simulate the opening of a new navigation tab by executing the button's
        /// command with the new tab navigation mode.
        /// </summary>
        /// <param name="btn"></param>
        private static void SimulateMiddleClickOpenNewTab(ButtonBase btn)
        {
            if (btn.Command == null) return;

            var app = App.Current;

            // Tab mode lasts only for this synchronous Execute call, so any navigation it triggers
            // opens in a new tab; it is reset even when the command throws.
            app.RoutingMode = NavigationRoutingMode.NewTab;
            try
            {
                btn.Command.Execute(btn.CommandParameter);
            }
            finally
            {
                app.RoutingMode = NavigationRoutingMode.SameTab;
            }
        }

        #endregion

        #region Exceptions

        private static void SetupExceptionHandling()
        {
            RollbarService.ConfigureRollbar();

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // Non-Exception objects are ignored. The return value cannot keep the process
                // alive from this handler.
                if (args.ExceptionObject is Exception e)
                    HandleUnexpectedException(e);
            };

            // Inside the constructor, Application.Current already refers to this instance because
            // the base Application constructor has run.
            Current.DispatcherUnhandledException += (sender, args) =>
                args.Handled = HandleUnexpectedException(args.Exception);
        }

        /// <summary>
        /// Handles the unexpected exception.
        /// </summary>
        /// <param name="e">The Exception</param>
        /// <returns>Returns a bool indicating if we should mark the application as handled, or allow it to
        /// continue processing.</returns>
        /// <remarks>Returning false will result in the application crashing now.</remarks>
        private static bool HandleUnexpectedException(Exception e)
        {
            if (e is VelvelioException ex)
            {
                DialogService ds = new();
                ds.ShowError(ex.GetUserFriendlyMessage(), "No se puede realizar esta acción");
                // VelvelioException is treated as an expected, user-facing error. It is not sent
                // to Rollbar, and returning true keeps the app running.
                return true;
            }

            bool wasReported = RollbarService.ReportException(e);

            string message = $"Lo sentimos. Ha ocurrido un error inesperado en {Constants.AppName}. ";

            if (wasReported)
                message += $"Se ha enviado un reporte detallado del error para que nuestro equipo pueda investigarlo. \n";
            else
                message += $"Si el error persiste, por favor comuníquese con nuestro servicio técnico. \n";

            message += $"\nMensaje de error:\n{e.Message}";

            DialogService dialogService = new();
            dialogService.ShowError(message, "¡Ups! Algo salió mal");

            // False leaves the dispatcher exception unhandled, so the app terminates after the
            // dialog closes.
            return false;
        }

        #endregion

        #region Startup Setup

        private void SetupServices()
        {
            Constants.GetStorageDirectory();

            Logger.Driver = new LogDriver()
            {
                Directory = Constants.LogsFolder
            };

            ServiceCollection services = new();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<ConnectionService>();
            services.AddSingleton<WorkstationService>();
            services.AddSingleton<IClipboardService, ClipboardService>();
            services.AddSingleton<IPrintService, PrintService>();
            services.AddSingleton<LicenceService>((_) =>
            {
                return new() 
                { 
                    LicencePath = Constants.LicencePath, 
                    PreviousLicencePath = Constants.PreviousLicencePath 
                };
            });

            // One instance is registered under both types so they share the same settings. Two
            // separate type registrations would create two singletons.
            var settingsService = new SettingsService(Constants.SettingsPath);

            services.AddSingleton<IStore<ConnectionInfo>>(settingsService);
            services.AddSingleton<SettingsService>(settingsService);

            // Every resolution of INavigationService returns this App, which forwards navigation
            // to the current window.
            services.AddTransient<INavigationService>((_) => this);

            Ioc.Default.ConfigureServices(services.BuildServiceProvider());
        }

        #endregion

        #region Localization
        private static void SetupCulture()
        {
            // GetCultureInfo returns a read-only culture, so it is cloned before the patterns are
            // changed. With these patterns, dates show two-digit day and month, and times use
            // 24-hour form, as in 14:07:09.
            var culture = (CultureInfo)CultureInfo.GetCultureInfo("es-AR").Clone();
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            culture.DateTimeFormat.LongTimePattern = "HH:mm:ss";

            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            // The default-thread settings extend the culture to threads created later, not just
            // this one.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            
            // Set the language for the entire application, for all views
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(
                        CultureInfo.CurrentCulture.Name
                        )
                    )
                );

            Humanizer.Configuration.Configurator.Formatters.Register("es", new SpanishHumanizerFormatter());

            // This is to make the DatePicker use it as its culture
            HandyControl.Tools.ConfigHelper.Instance.SetLang("es");
        }
        #endregion

        #region Licences
        private void StartLicenceCheckTimer()
        {
            timerCheckLicence = new DispatcherTimer();
            timerCheckLicence.Interval = Constants.LicenceTimerInterval;
            timerCheckLicence.Tick += TimerCheckLicence_Tick;
            timerCheckLicence.Start();
        }

        private void TimerCheckLicence_Tick(object? sender, EventArgs e)
        {
            // Ticks are ignored once this timer is stopped.
            if (timerCheckLicence != null && timerCheckLicence.IsEnabled)
                appViewModel.CheckLicence();
        }

        private void StopLicenceCheckTimer()
        {
            timerCheckLicence?.Stop();
        }
        #endregion

        #region Window Changing
        private void ShowWindow(Window window, object viewModel)
        {
            // The new window is shown and made MainWindow before the old one closes. That way, a
            // moment with no open window cannot trigger shutdown under the default
            // OnLastWindowClose mode.
            IsChangingWindow = true;
            var oldWindow = MainWindow;

            window.DataContext = viewModel;
            MainWindow = window;
            window.Show();

            // If the same window is passed again, it is reused rather than closed.
            if (oldWindow != window)
                oldWindow?.Close();

            IsChangingWindow = false;
        }

        public void Receive(ChangeWindowMessage message)
        {
            // Invoke runs the window switch on the UI thread and blocks the sender until it
            // finishes. The exception below reaches the sender.
            Current.Dispatcher.Invoke(() =>
            {
                if (message.ViewModel is StartupViewModel)
                {
                    StopLicenceCheckTimer();
                    ShowWindow(new StartupWindow(), message.ViewModel);
                }
                else if (message.ViewModel is MainViewModel)
                {
                    StartLicenceCheckTimer();
                    ShowWindow(new MainWindow(), message.ViewModel);
                }
                else throw new Exception("View model not supported");
            });
        }
        #endregion

        #region Navigation

        /// <summary>
        /// This tells the app's window to start navigation to an page.
        /// </summary>
        /// <typeparam name="T">Expects the view model type of the page navigated.</typeparam>
        /// <param name="argument"></param>
        /// <returns>The view model of type T</returns>
        T INavigationService.Navigate<T>(object? argument, NavigationRoutingMode? routingMode)
            => appViewModel.CurrentWindow.Navigate<T>(argument, routingMode);

        /// <summary>
        /// This tells the app's window to close a page.
        /// </summary>
        /// <param name="page">The PageView or any of its view models to signal to the NavigationService:
        /// that tells it the page to close.</param>
        /// <param name="result">Optionally, you can set the result to send back to the source page.</param>
        void INavigationService.Close(INavigationPage page, bool? result)
            => appViewModel.CurrentWindow.Close(page, result);
            
        #endregion

        #region Updating Settings

        public void Receive(ThemeChangedMessage message)
        {
            UpdateTheme(message.Theme);
        }

        private void UpdateTheme(ZenroVelTheme theme)
        {
            // BeginInvoke queues the change without blocking the sender. A theme value outside
            // these cases leaves the theme unchanged, but DecimalSign is still notified.
            Current.Dispatcher.BeginInvoke(() =>
            {
                switch (theme)
                {
                    case ZenroVelTheme.Automatic:
                        HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ThemeManager.GetSystemTheme();
                        break;
                    case ZenroVelTheme.Light:
                        HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Light;
                        break;
                    case ZenroVelTheme.Dark:
                        HandyControl.Themes.ThemeManager.Current.ApplicationTheme = HandyControl.Themes.ApplicationTheme.Dark;
                        break;
                }

                Velvelio.Windows.Attached.DecimalSign.ThemeChanged();
            });
        }
        #endregion

        public void Receive(LoginMessage message)
        {
            var settings = Ioc.Default.GetRequiredService<SettingsService>();
            // A user with no stored preferences gets a new preferences entry.
            var userPreferences = settings.Preferences.GetOrNewUserPrefs(message.User.Id);

            UpdateTheme(userPreferences.Theme);
        }

        public void Receive(LogoutMessage message)
        {
            // After logout, the theme always returns to Light, whatever the user's preference.
            UpdateTheme(ZenroVelTheme.Light);
        }
    }
}
