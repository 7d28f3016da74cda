using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport.Closure
{
    /// <summary>
    /// View of StepBViewModel; everything is bound in the XAML.
    /// </summary>
    public partial class StepBView : UserControl
    {
        public StepBView()
        {
            InitializeComponent();
        }
    }
}
