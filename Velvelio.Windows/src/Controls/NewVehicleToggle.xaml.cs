using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour NewVehicleToggle.xaml
/// </summary>
public partial class NewVehicleToggle : UserControl
{
    /// <summary>
    /// All behaviour of this control lives in its XAML.
    /// </summary>
    public NewVehicleToggle()
    {
        InitializeComponent();
    }
}
