/*
 * Code-behind for a user control that only loads its XAML-defined layout in the constructor.
 */
namespace Velvelio.Windows.Views.Hub
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HubTransactionEditView.xaml
    /// </summary>
    public partial class HubTransactionEditView : UserControl
    {
        public HubTransactionEditView()
        {
            InitializeComponent();
        }
    }
}
