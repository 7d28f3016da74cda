using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls {
    /// <summary>
    /// Interaction logic for EmptyModelList.xaml
    /// </summary>
    public partial class EmptyModelList : UserControl {
        /// <summary>
        /// InitializeComponent loads the markup and wires its named elements; it must run before
        /// anything touches them.
        /// </summary>
        public EmptyModelList() {
            InitializeComponent();
        }
    }
}
