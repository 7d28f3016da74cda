using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of DepositsMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class DepositsMasterView : UserControl
    {
        public DepositsMasterView()
        {
            InitializeComponent();
        }
    }
}
