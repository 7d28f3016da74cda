/*
 * When the control has loaded, it puts keyboard focus in the name text box so the user can start
 * typing right away.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for FirstUserCreateView.xaml
/// </summary>
public partial class FirstUserCreateView : UserControl
{
    public FirstUserCreateView()
    {
        InitializeComponent();

        Loaded += FirstUserCreateView_Loaded;
    }

    private void FirstUserCreateView_Loaded(object sender, RoutedEventArgs e)
    {
        textBoxName.Focus();
    }
}
