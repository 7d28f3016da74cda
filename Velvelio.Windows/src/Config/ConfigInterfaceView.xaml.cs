/*
 * Code-behind for a settings view whose one click handler switches the application's HandyControl
 * theme to light.
 */
using System.Windows;
using System.Windows.Controls;
using HandyControl.Themes;

namespace Velvelio.Windows.Views.Config;
/// <summary>
/// Lógica de interacción para ConfigInterfaceView.xaml
/// </summary>
public partial class ConfigInterfaceView : UserControl
{
    public ConfigInterfaceView()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Sets the shared ThemeManager, so the change is application-wide; repeated clicks leave
        // it on Light.
        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
    }
}
