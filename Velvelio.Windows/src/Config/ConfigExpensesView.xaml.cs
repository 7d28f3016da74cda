using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Lógica de interacción para ConfigExpensesView.xaml
/// </summary>
public partial class ConfigExpensesView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigExpensesView()
    {
        InitializeComponent();
    }
}
