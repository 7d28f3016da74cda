/*
 * WPF user control whose code-behind only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

public partial class UserWorkstation : UserControl
{
    public UserWorkstation()
    {
        InitializeComponent();
    }
}
