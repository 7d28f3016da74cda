/*
 * Builds this user control from its XAML through InitializeComponent; the code-behind holds no
 * fields, handlers or other logic.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale.Payments;

/// <summary>
/// Interaction logic for CashPaymentView.xaml
/// </summary>
public partial class CashPaymentView : UserControl
{
	public CashPaymentView()
	{
		InitializeComponent();
	}
}
