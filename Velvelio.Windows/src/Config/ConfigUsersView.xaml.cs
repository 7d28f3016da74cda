using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config
{
    /// <summary>
    /// Lógica de interacción para ConfigUsersView.xaml
    /// </summary>
    public partial class ConfigUsersView : UserControl
    {
        /// <summary>
        /// Layout and bindings declared in the XAML exist only after InitializeComponent.
        /// </summary>
        public ConfigUsersView()
        {
            InitializeComponent();
        }
    }
}
