/*
 * Code-behind for a filter user control with no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport
{
    public partial class OtherMovementsFilterView : UserControl
    {
        public OtherMovementsFilterView()
        {
            InitializeComponent();
        }
    }
}
