using System.Windows.Controls;

namespace Velvelio.Windows.Views.Main
{
    /// <summary>
    /// View of DebugViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class DebugView : UserControl
    {
        public DebugView()
        {
            InitializeComponent();
        }
    }
}
