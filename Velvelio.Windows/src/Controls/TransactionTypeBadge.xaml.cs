using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour TransactionTypeBadge.xaml
/// </summary>
public partial class TransactionTypeBadge : UserControl
{
    /// <summary>
    /// The badge content is defined in the XAML.
    /// </summary>
    public TransactionTypeBadge()
    {
        InitializeComponent();
    }
}
