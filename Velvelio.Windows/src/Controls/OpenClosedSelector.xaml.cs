using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour OpenClosedSelector.xaml
/// </summary>
public partial class OpenClosedSelector : UserControl
{
    /// <summary>
    /// All behaviour of this control lives in its XAML.
    /// </summary>
    public OpenClosedSelector()
    {
        InitializeComponent();
    }
}
