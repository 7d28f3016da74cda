/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout and holds no
 * further logic.
 */
namespace Velvelio.Windows.Views.Hub
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HubTransactionEditSimpleView.xaml
    /// </summary>
    public partial class HubTransactionEditSimpleView : UserControl
    {
        public HubTransactionEditSimpleView()
        {
            this.InitializeComponent();
        }
    }
}
