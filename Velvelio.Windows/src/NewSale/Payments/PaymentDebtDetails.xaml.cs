/*
 * The constructor only loads the control's XAML through InitializeComponent, and nothing else in
 * this code-behind adds state or behaviour.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale.Payments;

/// <summary>
/// Interaction logic for PaymentDebtDetails.xaml
/// </summary>
public partial class PaymentDebtDetails : UserControl
{
	public PaymentDebtDetails()
	{
		InitializeComponent();
	}
}
