/*
 * Loads the user control's XAML markup in its constructor through InitializeComponent and adds no
 * fields, event handlers or further logic.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale;

/// <summary>
/// Interaction logic for PreviousSaleBannerView.xaml
/// </summary>
public partial class PreviousSaleBannerView : UserControl
{
	public PreviousSaleBannerView()
	{
		InitializeComponent();
	}
}
