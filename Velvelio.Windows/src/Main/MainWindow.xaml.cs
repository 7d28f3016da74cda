/*
 * Hosts the main view model. It registers itself on the default weak-reference messenger, shows
 * each NotificationMessage as a success growl, and unregisters when unloaded. After
 * initialization, a 200 ms one-shot timer asks the view model to open its first page. Closing asks
 * for confirmation when pages other than the dashboard are open.
 */
using HandyControl.Controls;

using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;

using Velvelio.App.Messages;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Main;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Velvelio.Windows.Views.Main;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : IRecipient<NotificationMessage>
{
    private DispatcherTimer initialTimer;

    public MainWindow()
    {
        InitializeComponent();

        WeakReferenceMessenger.Default.RegisterAll(this);

        Unloaded += (s, e) => WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    protected override void OnInitialized(System.EventArgs e)
    {
        base.OnInitialized(e);

        // InitializeFirstPage is deferred by 200 ms instead of being called here; the Tick handler
        // stops the timer, so it fires once and acts only if DataContext is a MainViewModel by
        // then.
        initialTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
        initialTimer.Tick += InitialTimer_Tick;
        initialTimer.Start();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // While the app is changing windows, the close goes ahead with no prompt and
        // base.OnClosing is not called.
        if (App.Current.IsChangingWindow)
        {
            return;
        }

        var dialogService = Ioc.Default.GetRequiredService<IDialogService>();
        // Direct cast: DataContext must be a MainViewModel at this point.
        MainViewModel vm = (MainViewModel)DataContext;

        // If there are pages open other than the dashboard, ask for confirmation before exiting
        if (vm.Tabs.Count > 0)
        {
            // A lone dashboard tab closes without asking, and zero tabs also skip the prompt.
            if (vm.Tabs.Count == 1 && vm.Tabs[0].Page is DashboardViewModel)
            {
                base.OnClosing(e);
            }
            else
            {
                var yes = dialogService.Ask("¿Está seguro que desea salir de ZenroVel?", "Salir de ZenroVel");
                if (!yes)
                {
                    // Answering no cancels the close; yes leaves e.Cancel unchanged.
                    e.Cancel = true;
                }
            }
        }

        base.OnClosing(e);
    }

    #region Messages

    public void Receive(NotificationMessage message)
    {
        // The title is empty, so only the message text is shown.
        Growl.Success(message.Text, "");
    }

    #endregion

    private void InitialTimer_Tick(object sender, System.EventArgs e)
    {
        initialTimer.Stop();
        (DataContext as MainViewModel)?.InitializeFirstPage();
    }
}
