using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Config
{
    /// <summary>
    /// Lógica de interacción para ConfigPaymentMethodsView.xaml
    /// </summary>
    public partial class ConfigPaymentMethodsView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout; named elements are null until it has run.
        /// </summary>
        public ConfigPaymentMethodsView()
        {
            InitializeComponent();
        }
    }
}
