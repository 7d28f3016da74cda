/*
 * Code-behind for a WPF user control that only loads its XAML layout and defines no properties or
 * handlers.
 */
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour SalePaymentCardExpander.xaml
    /// </summary>
    public partial class SalePaymentCardExpander : UserControl
    {
        public SalePaymentCardExpander()
        {
            InitializeComponent();
        }

    }
}
