using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport
{
    /// <summary>
    /// Lógica de interacción para PrintPageView.xaml
    /// </summary>
    public partial class PrintPageView : UserControl
    {
        /// <summary>
        /// InitializeComponent creates the printable layout declared in the XAML.
        /// </summary>
        public PrintPageView()
        {
            InitializeComponent();
        }
    }
}
