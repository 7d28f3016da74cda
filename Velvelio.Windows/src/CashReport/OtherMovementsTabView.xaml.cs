/*
 * User control code-behind whose only logic hands preview mouse-wheel events to a shared
 * extension.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Velvelio.Windows.Views.CashReport
{
    public partial class OtherMovementsTabView : UserControl
    {
        public OtherMovementsTabView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Preview events tunnel, so this runs before the grid's own scrolling.
        /// </summary>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            sender.PreventDataGridFromCapturingMouseWheelEvents(e);
        }
    }
}
