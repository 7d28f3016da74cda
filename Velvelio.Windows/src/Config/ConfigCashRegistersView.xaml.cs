using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Interaction logic for ConfigCashRegistersView.xaml
/// </summary>
public partial class ConfigCashRegistersView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigCashRegistersView()
    {
        InitializeComponent();
    }
}
