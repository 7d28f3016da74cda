/*
 * Code-behind for a user control whose constructor only loads the XAML-defined layout through
 * InitializeComponent and adds no logic of its own.
 */
namespace Velvelio.Windows.Views.Hub
{
    using HandyControl.Controls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for HubExpensePaymentView.xaml
    /// </summary>
    public partial class HubExpensePaymentView : UserControl
    {
        public HubExpensePaymentView()
        {
            InitializeComponent();
        }
    }
}
