using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of HubDebtCondonationViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class HubDebtCondonationView : UserControl
    {
        public HubDebtCondonationView()
        {
            InitializeComponent();
        }
    }
}
