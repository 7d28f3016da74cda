using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of WorkstationFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class WorkstationFormView : UserControl
    {
        public WorkstationFormView()
        {
            InitializeComponent();
        }
    }
}
