using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Closure
{
    /// <summary>
    /// View of StepAViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class StepAView : UserControl
    {
        public StepAView()
        {
            InitializeComponent();
        }
    }
}
