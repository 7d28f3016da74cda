using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of ExpensesMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class ExpensesMasterView : UserControl
    {
        public ExpensesMasterView()
        {
            InitializeComponent();
        }
    }
}
