/*
 * Code-behind for a user control that loads its XAML layout and exposes a bindable Title string,
 * which defaults to the caption given in its metadata.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls {
    /// <summary>
    /// Interaction logic for DepositSelector.xaml
    /// </summary>
    public partial class DepositSelector : UserControl {
        public DepositSelector() {
            InitializeComponent();
        }

        /// <summary>
        /// Title is a dependency property so markup can bind or override it, and any instance that
        /// never sets it shows the default caption.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DepositSelector), new PropertyMetadata("Depósito a utilizar"));

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
