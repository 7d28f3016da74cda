using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Lógica de interacción para ConfigBusinessView.xaml
/// </summary>
public partial class ConfigBusinessView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigBusinessView()
    {
        InitializeComponent();
    }
}
