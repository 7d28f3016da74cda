/*
 * This code-behind's only work is calling InitializeComponent to load the user control's XAML; it
 * declares no fields, handlers or methods.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale.Payments;

/// <summary>
/// Interaction logic for PaymentDepositDetails.xaml
/// </summary>
public partial class PaymentDepositDetails : UserControl
{
	public PaymentDepositDetails()
	{
		InitializeComponent();
	}
}
