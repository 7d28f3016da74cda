using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters;

/// <summary>
/// Interaction logic for UserPopupFilter.xaml
/// </summary>
public partial class UserPopupFilter : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public UserPopupFilter()
    {
        InitializeComponent();
    }
}
