using System.Windows.Controls;

namespace Velvelio.Windows.Views.Details {
    /// <summary>
    /// Interaction logic for ProductDetailsView.xaml
    /// </summary>
    public partial class ProductDetailsView : UserControl {
        /// <summary>
        /// InitializeComponent loads the markup and wires its named elements; it must run before
        /// anything touches them.
        /// </summary>
        public ProductDetailsView() {
            InitializeComponent();
        }
    }
}
