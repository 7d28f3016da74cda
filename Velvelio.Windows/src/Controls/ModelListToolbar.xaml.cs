using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour ModelListToolbar.xaml
/// </summary>
public partial class ModelListToolbar : UserControl
{
    /// <summary>
    /// Toolbar layout and bindings are defined in the XAML.
    /// </summary>
    public ModelListToolbar()
    {
        InitializeComponent();
    }
}
