/*
 * Code-behind for a WPF user control that only loads its XAML layout and adds no properties or
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour SaleCardExpander.xaml
    /// </summary>
    public partial class SaleCardExpander : UserControl
    {
        public SaleCardExpander()
        {
            InitializeComponent();
        }

    }
}
