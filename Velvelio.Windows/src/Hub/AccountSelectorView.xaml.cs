using System.Windows.Controls;

namespace Velvelio.Windows.Views.Hub
{
    /// <summary>
    /// View of AccountSelectorViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class AccountSelectorView : UserControl
    {
        public AccountSelectorView()
        {
            InitializeComponent();
        }
    }
}
