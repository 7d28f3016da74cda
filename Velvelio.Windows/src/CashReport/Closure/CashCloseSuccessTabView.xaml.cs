using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Closure
{
    /// <summary>
    /// View of CashCloseSuccessTabViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class CashCloseSuccessTabView : UserControl
    {
        public CashCloseSuccessTabView()
        {
            InitializeComponent();
        }
    }
}
