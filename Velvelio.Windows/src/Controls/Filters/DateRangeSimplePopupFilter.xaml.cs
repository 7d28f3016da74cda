using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters
{
    /// <summary>
    /// View of DateRangeSimplePopupFilterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class DateRangeSimplePopupFilter : UserControl
    {
        public DateRangeSimplePopupFilter()
        {
            InitializeComponent();
        }
    }
}
