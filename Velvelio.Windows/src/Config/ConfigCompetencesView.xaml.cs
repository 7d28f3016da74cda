using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Lógica de interacción para ConfigCompetencesView.xaml
/// </summary>
public partial class ConfigCompetencesView : UserControl
{
    /// <summary>
    /// Loads the XAML; elements named there are null until this runs.
    /// </summary>
    public ConfigCompetencesView()
    {
        InitializeComponent();
    }
}
