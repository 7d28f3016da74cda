using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour TransactionCardExpanderDetails.xaml
/// </summary>
public partial class TransactionCardExpanderDetails : UserControl
{
    /// <summary>
    /// All behaviour of this control lives in its XAML.
    /// </summary>
    public TransactionCardExpanderDetails()
    {
        InitializeComponent();
    }
}
