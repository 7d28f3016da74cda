/*
 * Code-behind that loads its XAML layout and exposes its DataContext as a typed supplier
 * settlement view model through a read-only property.
 */
namespace Velvelio.Windows.Views.Hub
{
	using Velvelio.App.ViewModels.Hub;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for HubSupplierSettlementView.xaml
	/// </summary>
	public partial class HubSupplierSettlementView : UserControl
	{
		public HubSupplierSettlementView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// This is null, not an exception, when the DataContext is unset or of another type.
		/// </summary>
		public HubSupplierSettlementViewModel? ViewModel => this.DataContext as HubSupplierSettlementViewModel;

	}
}
