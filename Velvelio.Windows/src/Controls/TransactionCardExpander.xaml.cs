/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout. It adds no
 * properties or event handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour TransactionCardExpander.xaml
    /// </summary>
    public partial class TransactionCardExpander : UserControl
    {

        public TransactionCardExpander()
        {
            InitializeComponent();
        }

    }
}
