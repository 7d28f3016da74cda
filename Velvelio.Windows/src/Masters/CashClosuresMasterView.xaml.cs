using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of CashClosuresMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class CashClosuresMasterView : UserControl
    {
        public CashClosuresMasterView()
        {
            InitializeComponent();
        }
    }
}
