/*
 * Calls InitializeComponent to load the user control's XAML and holds no fields, event handlers or
 * other code of its own.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for LoginView.xaml
/// </summary>
public partial class LoginView : UserControl
{
	public LoginView()
	{
		InitializeComponent();
	}
}
