using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubCashTransferViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubCashTransferView : UserControl
    {
        public HubCashTransferView()
        {
            InitializeComponent();
        }
    }
}
