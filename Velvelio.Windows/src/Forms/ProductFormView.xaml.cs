using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of ProductFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class ProductFormView : UserControl
    {
        public ProductFormView()
        {
            InitializeComponent();
        }
    }
}
