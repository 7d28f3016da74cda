using System.Windows.Controls;
using Velvelio.Windows.ViewModels.Common;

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
