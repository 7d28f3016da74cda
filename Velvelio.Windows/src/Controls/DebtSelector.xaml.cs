/*
 * Code-behind for a user control that loads its XAML layout and exposes a bindable Title string,
 * which defaults to the caption given in its metadata.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls {
    /// <summary>
    /// Interaction logic for DebtSelector.xaml
    /// </summary>
    public partial class DebtSelector : UserControl {
        public DebtSelector() {
            InitializeComponent();
        }

        /// <summary>
        /// Title is a dependency property so markup can bind or override it, and instances that
        /// never set it show the default caption.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DebtSelector), new PropertyMetadata("Deuda a pagar"));

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
