/*
 * Once the control has loaded, it places keyboard focus on the name text box so the user can enter
 * a name without clicking.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for WorkstationCreateView.xaml
/// </summary>
public partial class WorkstationCreateView : UserControl
{
    public WorkstationCreateView()
    {
        InitializeComponent();

        Loaded += WorkstationCreateView_Loaded;
    }

    private void WorkstationCreateView_Loaded(object sender, RoutedEventArgs e)
    {
        textBoxName.Focus();
    }
}
