using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubAccountAdjustmentViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubAccountAdjustmentView : UserControl
    {
        public HubAccountAdjustmentView()
        {
            InitializeComponent();
        }
    }
}
