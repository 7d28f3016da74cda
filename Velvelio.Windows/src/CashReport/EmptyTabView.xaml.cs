/*
 * Code-behind for a user control whose content is defined entirely in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport
{
    public partial class EmptyTabView : UserControl
    {
        public EmptyTabView()
        {
            InitializeComponent();
        }
    }
}
