using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of PaymentMethodFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class PaymentMethodFormView : UserControl
    {
        public PaymentMethodFormView()
        {
            InitializeComponent();
        }
    }
}
