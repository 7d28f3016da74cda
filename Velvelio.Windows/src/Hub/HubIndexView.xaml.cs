/*
 * Code-behind that loads its XAML layout and turns a double-click on a list box into a call to the
 * view model's OpenOptionCommand with the selected item.
 */
namespace Velvelio.Windows.Views.Hub
{
    using Velvelio.App.ViewModels.Hub;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for HubIndexView.xaml
    /// </summary>
    public partial class HubIndexView : UserControl
    {
        public HubIndexView()
        {
            InitializeComponent();
        }
        

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Each cast throws InvalidCastException if the sender, DataContext or selected item is
            // of another type.
            var listBox = (ListBox)sender;
            var viewModel = (HubIndexViewModel)this.DataContext;
            var option = (HubIndexViewModel.Option)listBox.SelectedItem;
            viewModel.OpenOptionCommand.Execute(option);
        }
    }
}
