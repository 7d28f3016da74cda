using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubCashExtractionViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubCashExtractionView : UserControl
    {
        public HubCashExtractionView()
        {
            InitializeComponent();
        }
    }
}
