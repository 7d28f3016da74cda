using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour SaveCancelButtons.xaml
/// </summary>
public partial class SaveCancelButtons : UserControl
{
    /// <summary>
    /// The buttons and their bindings are defined in the XAML.
    /// </summary>
    public SaveCancelButtons()
    {
        InitializeComponent();
    }
}
