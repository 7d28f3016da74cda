using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of UserFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class UserFormView : UserControl
    {
        public UserFormView()
        {
            InitializeComponent();
        }
    }
}
