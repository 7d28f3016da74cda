/*
 * The only code is a constructor that loads the user control's XAML through InitializeComponent;
 * nothing here adds fields or handlers.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for LicenceInvalidView.xaml
/// </summary>
public partial class LicenceInvalidView : UserControl
{
	public LicenceInvalidView()
	{
		InitializeComponent();
	}
}
