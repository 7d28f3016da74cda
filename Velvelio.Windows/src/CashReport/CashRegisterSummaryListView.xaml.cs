using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport
{
    /// <summary>
    /// Lógica de interacción para CashRegisterSummaryListView.xaml
    /// </summary>
    public partial class CashRegisterSummaryListView : UserControl
    {
        /// <summary>
        /// The summary list is declared in XAML and created here by InitializeComponent.
        /// </summary>
        public CashRegisterSummaryListView()
        {
            InitializeComponent();
        }
    }
}
