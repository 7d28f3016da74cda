/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout, with no other
 * logic.
 */
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour SaleLineCardExpander.xaml
    /// </summary>
    public partial class SaleLineCardExpander : UserControl
    {
        public SaleLineCardExpander()
        {
            InitializeComponent();
        }

    }
}
