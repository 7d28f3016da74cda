/*
 * Code-behind for a WPF user control. It loads the XAML layout and adds one bool dependency
 * property that markup or a parent control can bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour MovementCardExpander.xaml
    /// </summary>
    public partial class MovementCardExpander : UserControl
    {

        public MovementCardExpander()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false and registers no change callback, so any visible effect must come from
        /// bindings or triggers in the XAML.
        /// </summary>
        public static readonly DependencyProperty IsFinalBalanceAmountVisibleProperty =
            DependencyProperty.Register("IsFinalBalanceAmountVisible", typeof(bool), typeof(MovementCardExpander), new PropertyMetadata(false));

        public bool IsFinalBalanceAmountVisible
        {
            get { return (bool)GetValue(IsFinalBalanceAmountVisibleProperty); }
            set { SetValue(IsFinalBalanceAmountVisibleProperty, value); }
        }
    }
}
