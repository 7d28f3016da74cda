using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;
/// <summary>
/// Lógica de interacción para ConfigIndexView.xaml
/// </summary>
public partial class ConfigIndexView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigIndexView()
    {
        InitializeComponent();
    }
}
