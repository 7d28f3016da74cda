/*
 * Code-behind for a user control that loads its XAML layout and exposes two bindable flags,
 * IsHidden and IsHiddenTextVisible, both true by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls {
    /// <summary>
    /// Interaction logic for HidableElement.xaml
    /// </summary>
    public partial class HidableElement : UserControl {
        public HidableElement() {
            InitializeComponent();
        }

        public bool IsHidden {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public bool IsHiddenTextVisible {
            get { return (bool)GetValue(IsHiddenTextVisibleProperty); }
            set { SetValue(IsHiddenTextVisibleProperty, value); }
        }

        /// <summary>
        /// These registrations come after the wrapper properties, but static fields are initialized
        /// before any instance exists, so the order has no effect. The metadata default of true
        /// applies until a binding or setter supplies another value.
        /// </summary>
        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.Register("IsHidden", typeof(bool), typeof(HidableElement), new PropertyMetadata(true));

        public static readonly DependencyProperty IsHiddenTextVisibleProperty =
            DependencyProperty.Register("IsHiddenTextVisible", typeof(bool), typeof(HidableElement), new PropertyMetadata(true));
    }
}
