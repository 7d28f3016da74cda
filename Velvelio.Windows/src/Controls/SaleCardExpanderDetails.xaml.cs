using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour SaleCardExpanderDetails.xaml
/// </summary>
public partial class SaleCardExpanderDetails : UserControl
{
    /// <summary>
    /// All behaviour of this control lives in its XAML.
    /// </summary>
    public SaleCardExpanderDetails()
    {
        InitializeComponent();
    }
}
