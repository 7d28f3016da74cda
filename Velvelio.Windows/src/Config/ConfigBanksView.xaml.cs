using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Interaction logic for ConfigBanksView.xaml
/// </summary>
public partial class ConfigBanksView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigBanksView()
    {
        InitializeComponent();
    }
}
