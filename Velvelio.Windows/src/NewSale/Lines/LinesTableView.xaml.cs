using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale.Lines;

/// <summary>
/// Interaction logic for LinesTableView.xaml
/// </summary>
public partial class LinesTableView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML table; rows come from bindings.
    /// </summary>
    public LinesTableView()
    {
        InitializeComponent();
    }
}
