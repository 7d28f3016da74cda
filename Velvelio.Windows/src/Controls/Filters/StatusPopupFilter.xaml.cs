using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters;

/// <summary>
/// Interaction logic for StatusPopupFilter.xaml
/// </summary>
public partial class StatusPopupFilter : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public StatusPopupFilter()
    {
        InitializeComponent();
    }
}
