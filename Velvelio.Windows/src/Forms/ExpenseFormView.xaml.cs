using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of ExpenseFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class ExpenseFormView : UserControl
    {
        public ExpenseFormView()
        {
            InitializeComponent();
        }
    }
}
