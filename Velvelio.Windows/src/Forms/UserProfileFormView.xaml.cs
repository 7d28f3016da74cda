using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of UserProfileFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class UserProfileFormView : UserControl
    {
        public UserProfileFormView()
        {
            InitializeComponent();
        }
    }
}
