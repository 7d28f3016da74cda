using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Closure
{
    /// <summary>
    /// View of CashCloseTabViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class CashCloseTabView : UserControl
    {
        public CashCloseTabView()
        {
            InitializeComponent();
        }
    }
}
