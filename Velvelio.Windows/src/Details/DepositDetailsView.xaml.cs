using System.Windows.Controls;

namespace Velvelio.Windows.Views.Details {
    /// <summary>
    /// Interaction logic for DepositDetailsView.xaml
    /// </summary>
    public partial class DepositDetailsView : UserControl {
        /// <summary>
        /// InitializeComponent loads the markup and wires its named elements; it must run before
        /// anything touches them.
        /// </summary>
        public DepositDetailsView() {
            InitializeComponent();
        }
    }
}
