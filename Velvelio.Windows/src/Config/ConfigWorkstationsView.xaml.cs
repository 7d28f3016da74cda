using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config
{
    /// <summary>
    /// Lógica de interacción para ConfigWorkstationsView.xaml
    /// </summary>
    public partial class ConfigWorkstationsView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML content; nothing in the view exists before it.
        /// </summary>
        public ConfigWorkstationsView()
        {
            InitializeComponent();
        }
    }
}
