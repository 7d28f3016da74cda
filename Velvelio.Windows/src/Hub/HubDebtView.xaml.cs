using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubDebtViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubDebtView : UserControl
    {
        public HubDebtView()
        {
            InitializeComponent();
        }
    }
}
