/*
 * Calls InitializeComponent to build the user control from its XAML and adds no fields, handlers
 * or other code.
 */
#nullable disable
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale;

/// <summary>
/// Interaction logic for RefundsTableView.xaml
/// </summary>
public partial class RefundsTableView : UserControl
{
	public RefundsTableView()
	{
		InitializeComponent();
	}
}
