using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config
{
    /// <summary>
    /// Lógica de interacción para ConfigProductsView.xaml
    /// </summary>
    public partial class ConfigProductsView : UserControl
    {
        /// <summary>
        /// Named elements in the XAML are only usable after InitializeComponent has run.
        /// </summary>
        public ConfigProductsView()
        {
            InitializeComponent();
        }
    }
}
