using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Sales
{
    /// <summary>
    /// View of SuppliersTabViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class SuppliersTabView : UserControl
    {
        public SuppliersTabView()
        {
            InitializeComponent();
        }
    }
}
