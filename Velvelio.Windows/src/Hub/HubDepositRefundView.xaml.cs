using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubDepositRefundViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubDepositRefundView : UserControl
    {
        public HubDepositRefundView()
        {
            InitializeComponent();
        }
    }
}
