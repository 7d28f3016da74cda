using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour TransactionStatusLabel.xaml
/// </summary>
public partial class TransactionStatusLabel : UserControl
{
    /// <summary>
    /// All behaviour of this control lives in its XAML.
    /// </summary>
    public TransactionStatusLabel()
    {
        InitializeComponent();
    }
}
