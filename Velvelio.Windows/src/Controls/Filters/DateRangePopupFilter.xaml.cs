using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters;

/// <summary>
/// Interaction logic for DateRangePopupFilter.xaml
/// </summary>
public partial class DateRangePopupFilter : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public DateRangePopupFilter()
    {
        InitializeComponent();
    }
}
