/*
 * Code-behind for a startup user control that moves keyboard focus into the name text box once the
 * control has loaded, so typing can begin at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup
{
    public partial class BusinessNameView : UserControl
    {
        public BusinessNameView()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(BusinessNameView_Loaded);
        }

        private void BusinessNameView_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxName.Focus();
        }
    }
}
