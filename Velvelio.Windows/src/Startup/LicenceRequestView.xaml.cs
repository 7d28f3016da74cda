/*
 * As soon as the control has loaded, it gives keyboard focus to the name text box so that typing
 * can begin at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for LicenceRequestView.xaml
/// </summary>
public partial class LicenceRequestView : UserControl
{
    public LicenceRequestView()
    {
        InitializeComponent();

        Loaded += LicenceRequestView_Loaded;
    }

    private void LicenceRequestView_Loaded(object sender, RoutedEventArgs e)
    {
        textBoxName.Focus();
    }
}
