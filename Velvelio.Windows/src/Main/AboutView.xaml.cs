using System.Windows.Controls;

namespace Velvelio.Windows.Views.Main
{
    /// <summary>
    /// View of AboutViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
