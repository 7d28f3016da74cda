using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of ClientsMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class ClientsMasterView : UserControl
    {
        public ClientsMasterView()
        {
            InitializeComponent();
        }
    }
}
