namespace Velvelio.Windows.Views.Details
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for BankDetailsView.xaml
	/// </summary>
	public partial class BankDetailsView : UserControl
	{
		/// <summary>
		/// Only loads the XAML; this view adds no behaviour here.
		/// </summary>
		public BankDetailsView()
		{
			InitializeComponent();
		}
	}
}
