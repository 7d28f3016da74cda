/*
 * Builds the window from its XAML through InitializeComponent in the constructor, with no fields,
 * handlers or further logic here.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for StartupWindow.xaml
/// </summary>
public partial class StartupWindow : Window
{
	public StartupWindow()
	{
		InitializeComponent();
	}
}
