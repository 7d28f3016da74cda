using System.Windows.Controls;

namespace Velvelio.Windows.Views.Masters
{
    /// <summary>
    /// View of MovementsMasterViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class MovementsMasterView : UserControl
    {
        public MovementsMasterView()
        {
            InitializeComponent();
        }
    }
}
