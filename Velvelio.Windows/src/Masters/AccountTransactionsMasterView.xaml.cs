using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of AccountTransactionsMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class AccountTransactionsMasterView : UserControl
    {
        public AccountTransactionsMasterView()
        {
            InitializeComponent();
        }
    }
}
