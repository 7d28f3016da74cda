/*
 * User control code-behind that forwards its grid's preview mouse-wheel events to a shared
 * extension.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Velvelio.Windows.Views.CashReport.Sales
{
    public partial class PaymentsTabView : UserControl
    {
        public PaymentsTabView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The tunnelling preview event runs before the grid scrolls itself.
        /// </summary>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            sender.PreventDataGridFromCapturingMouseWheelEvents(e);
        }
    }
}
