using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config
{
    /// <summary>
    /// Lógica de interacción para ConfigSuppliersView.xaml
    /// </summary>
    public partial class ConfigSuppliersView : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first; it builds the visual tree from the XAML.
        /// </summary>
        public ConfigSuppliersView()
        {
            InitializeComponent();
        }
    }
}
