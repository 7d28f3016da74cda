/*
 * Builds the user control from its XAML through InitializeComponent, with no state, event handlers
 * or other logic in the code-behind.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for DbConnectionStatusView.xaml
/// </summary>
public partial class DbConnectionStatusView : UserControl
{
	public DbConnectionStatusView()
	{
		InitializeComponent();
	}
}
