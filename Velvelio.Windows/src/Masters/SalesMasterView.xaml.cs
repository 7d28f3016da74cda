using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of SalesMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class SalesMasterView : UserControl
    {
        public SalesMasterView()
        {
            InitializeComponent();
        }
    }
}
