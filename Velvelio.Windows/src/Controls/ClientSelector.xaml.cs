/*
 * Code-behind for a user control that loads its XAML layout and exposes one bindable string,
 * Label, whose default is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls {
    /// <summary>
    /// Interaction logic for ClientSelector.xaml
    /// </summary>
    public partial class ClientSelector : UserControl {
        public ClientSelector() {
            InitializeComponent();
        }

        /// <summary>
        /// Label is registered as a dependency property so markup can bind or style it, and the
        /// getter returns an empty string rather than null until a value is set.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(ClientSelector), new PropertyMetadata(""));

        public string Label {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
