using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of DebtsMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class DebtsMasterView : UserControl
    {
        public DebtsMasterView()
        {
            InitializeComponent();
        }
    }
}
