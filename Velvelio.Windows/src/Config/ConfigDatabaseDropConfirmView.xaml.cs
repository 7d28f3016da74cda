using System.Windows;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Interaction logic for ConfigDatabaseDropConfirmView.xaml
/// </summary>
public partial class ConfigDatabaseDropConfirmView : Window
{
    /// <summary>
    /// This is a Window, so its XAML must load here before it is shown.
    /// </summary>
    public ConfigDatabaseDropConfirmView()
    {
        InitializeComponent();
    }
}
