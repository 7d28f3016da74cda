using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of OperationKindFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class OperationKindFormView : UserControl
    {
        public OperationKindFormView()
        {
            InitializeComponent();
        }
    }
}
