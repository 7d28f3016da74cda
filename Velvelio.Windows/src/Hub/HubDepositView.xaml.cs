using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubDepositViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubDepositView : UserControl
    {
        public HubDepositView()
        {
            InitializeComponent();
        }
    }
}
