using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Sales
{
    /// <summary>
    /// Lógica de interacción para PaymentsFilterView.xaml
    /// </summary>
    public partial class PaymentsFilterView : UserControl
    {
        /// <summary>
        /// Builds the payment filter controls declared in XAML; no further setup.
        /// </summary>
        public PaymentsFilterView()
        {
            InitializeComponent();
        }
    }
}
