using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour SaveCancelOtherButtons.xaml
/// </summary>
public partial class SaveCancelOtherButtons : UserControl
{
    /// <summary>
    /// All behaviour of this control lives in its XAML.
    /// </summary>
    public SaveCancelOtherButtons()
    {
        InitializeComponent();
    }
}
