/*
 * Code-behind that loads its XAML layout and exposes its DataContext as a typed settlement view
 * model through a read-only property.
 */
namespace Velvelio.Windows.Views.Hub
{
	using HandyControl.Controls;
	using Velvelio.App.ViewModels.Hub;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for HubPaymentMethodSettlementView.xaml
	/// </summary>
	public partial class HubPaymentMethodSettlementView : UserControl
	{
		public HubPaymentMethodSettlementView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Because this uses "as", it yields null instead of throwing when the DataContext is unset
		/// or of another type.
		/// </summary>
		public HubPaymentMethodSettlementViewModel? ViewModel => this.DataContext as HubPaymentMethodSettlementViewModel;

	}
}
