using System.Windows.Controls;

namespace Velvelio.Windows.Views.Forms
{
    /// <summary>
    /// View of CompetenceFormViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class CompetenceFormView : UserControl
    {
        public CompetenceFormView()
        {
            InitializeComponent();
        }
    }
}
