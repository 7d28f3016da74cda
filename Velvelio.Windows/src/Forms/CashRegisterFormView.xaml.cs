using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of CashRegisterFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class CashRegisterFormView : UserControl
    {
        public CashRegisterFormView()
        {
            InitializeComponent();
        }
    }
}
