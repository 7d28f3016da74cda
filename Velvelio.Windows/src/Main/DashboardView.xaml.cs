using System.Windows.Controls;

namespace Velvelio.Windows.Views.Main
{
    /// <summary>
    /// View of DashboardViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
