/*
 * The constructor builds the user control from its XAML through InitializeComponent; the
 * code-behind adds no state, handlers or other logic.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup;

/// <summary>
/// Interaction logic for LicenceWelcomeView.xaml
/// </summary>
public partial class LicenceWelcomeView : UserControl
{
	public LicenceWelcomeView()
	{
		InitializeComponent();
	}
}
