using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of BankFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class BankFormView : UserControl
    {
        public BankFormView()
        {
            InitializeComponent();
        }
    }
}
