/*
 * Opens a modal confirmation window when a ShowPopUpWindowMessage carrying a
 * DatabaseDropConfirmViewModel arrives through the weak-reference messenger. The view registers in
 * its constructor, registers again on Loaded if an earlier Unloaded removed it, and unregisters on
 * Unloaded so an off-screen view opens no dialogs.
 */
using System.Windows;
using System.Windows.Controls;
using Velvelio.App.Messages;
using Velvelio.App.ViewModels.Config;
using CommunityToolkit.Mvvm.Messaging;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Interaction logic for ConfigDatabaseView.xaml
/// </summary>
public partial class ConfigDatabaseView : UserControl, IRecipient<ShowPopUpWindowMessage>
{
    public ConfigDatabaseView()
    {
        InitializeComponent();
        WeakReferenceMessenger.Default.RegisterAll(this);
        Loaded += (_, _) =>
        {
            // On first load the constructor has already registered, so this check avoids a second
            // registration.
            if (!WeakReferenceMessenger.Default.IsRegistered<ShowPopUpWindowMessage>(this))
            {
                WeakReferenceMessenger.Default.RegisterAll(this);
            }
        };
        Unloaded += (_, _) => WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    public void Receive(ShowPopUpWindowMessage message)
    {
        if (message.ViewModel is DatabaseDropConfirmViewModel vm)
        {
            var window = new ConfigDatabaseDropConfirmView
            {
                DataContext = vm,
                Owner = Window.GetWindow(this)
            };
            // Closing from the view model closes the window, which lets the blocking ShowDialog
            // call return.
            vm.Closed += (_, _) => window.Close();
            window.ShowDialog();
        }
    }
}
