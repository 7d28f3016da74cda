using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale.Payments;

/// <summary>
/// Interaction logic for PaymentsTableView.xaml
/// </summary>
public partial class PaymentsTableView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML table; rows come from bindings.
    /// </summary>
    public PaymentsTableView()
    {
        InitializeComponent();
    }
}
