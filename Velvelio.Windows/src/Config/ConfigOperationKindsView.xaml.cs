using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Lógica de interacción para ConfigOperationKindsView.xaml
/// </summary>
public partial class ConfigOperationKindsView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigOperationKindsView()
    {
        InitializeComponent();
    }
}
