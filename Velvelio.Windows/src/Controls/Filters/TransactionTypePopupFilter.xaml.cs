using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters;

/// <summary>
/// Interaction logic for TransactionTypePopupFilter.xaml
/// </summary>
public partial class TransactionTypePopupFilter : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public TransactionTypePopupFilter()
    {
        InitializeComponent();
    }
}
