using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Closure
{
    /// <summary>
    /// View of StepCViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class StepCView : UserControl
    {
        public StepCView()
        {
            InitializeComponent();
        }
    }
}
