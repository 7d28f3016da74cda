using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubBankTransferViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubBankTransferView : UserControl
    {
        public HubBankTransferView()
        {
            InitializeComponent();
        }
    }
}
