using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of TransactionsMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class TransactionsMasterView : UserControl
    {
        public TransactionsMasterView()
        {
            InitializeComponent();
        }
    }
}
