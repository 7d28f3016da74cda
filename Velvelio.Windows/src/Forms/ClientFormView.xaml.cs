using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of ClientFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class ClientFormView : UserControl
    {
        public ClientFormView()
        {
            InitializeComponent();
        }
    }
}
