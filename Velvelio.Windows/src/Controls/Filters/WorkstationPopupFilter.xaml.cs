using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters
{
    /// <summary>
    /// View of WorkstationFilterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class WorkstationPopupFilter : UserControl
    {
        public WorkstationPopupFilter()
        {
            InitializeComponent();
        }
    }
}
