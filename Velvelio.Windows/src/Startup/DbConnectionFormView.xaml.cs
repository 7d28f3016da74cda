/*
 * WPF code-behind for a user control whose layout and named elements come from its paired XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Startup
{
    /// <summary>
    /// Interaction logic for DbConnectionFormView.xaml
    /// </summary>
    public partial class DbConnectionFormView : UserControl
    {
        public DbConnectionFormView()
        {
            // Builds the visual tree from the XAML; without it the control shows nothing and its
            // named fields stay null.
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
