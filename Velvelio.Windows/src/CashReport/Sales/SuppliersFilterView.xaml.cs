using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Sales
{
    /// <summary>
    /// Lógica de interacción para SuppliersFilterView.xaml
    /// </summary>
    public partial class SuppliersFilterView : UserControl
    {
        /// <summary>
        /// Builds the supplier filter controls from XAML; the view adds no logic.
        /// </summary>
        public SuppliersFilterView()
        {
            InitializeComponent();
        }
    }
}
