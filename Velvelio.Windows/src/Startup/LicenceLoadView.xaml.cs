/*
 * Loads the user control's XAML through InitializeComponent in the constructor and declares no
 * fields, handlers or other members here.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for LicenceLoadView.xaml
/// </summary>
public partial class LicenceLoadView : UserControl
{
	public LicenceLoadView()
	{
		InitializeComponent();
	}
}
