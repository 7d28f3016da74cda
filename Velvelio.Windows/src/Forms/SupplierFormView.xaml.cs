using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of SupplierFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class SupplierFormView : UserControl
    {
        public SupplierFormView()
        {
            InitializeComponent();
        }
    }
}
