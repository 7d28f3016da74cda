/*
 * Code-behind that loads its XAML layout and manages focus. A credit text box is focused when it
 * becomes visible, unless the view model is in auto mode. The drop-down handlers record which
 * combo box is open. A selection change then moves focus to the next control only for that open
 * box, so changes made while it is closed leave focus alone.
 */
namespace Velvelio.Windows.Views.Hub
{
    using HandyControl.Controls;
    using Velvelio.App.ViewModels.Hub;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for HubTransactionEditAdvancedView.xaml
    /// </summary>
    public partial class HubTransactionEditAdvancedView : UserControl
    {
        /// <summary>
        /// This holds the combo box whose drop-down is open, and is null when none is.
        /// </summary>
        System.Windows.Controls.ComboBox? currentlyOpenedComboBox;
        public HubTransactionEditAdvancedView()
        {
            this.InitializeComponent();
        }

        private void CreditTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as HubTransactionEditAdvancedViewModel;
            if(viewModel != null)
            {
                var textBox = sender as System.Windows.Controls.TextBox;
                // Visibility changes fire on hide as well, so IsVisible confirms the box has just
                // appeared.
                if(textBox != null && textBox.IsVisible && !viewModel.IsInAutoMode)
                {
                    textBox.Focus();
                }
            }
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            this.currentlyOpenedComboBox = (System.Windows.Controls.ComboBox)sender;
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // This is cleared only when the recorded box closes, so a close event from another box
            // keeps the record.
            if (this.currentlyOpenedComboBox == (System.Windows.Controls.ComboBox)sender)
            {
                this.currentlyOpenedComboBox = null;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (System.Windows.Controls.ComboBox)sender;
            if (this.currentlyOpenedComboBox != comboBox)
            {
                return;
            }

            // Focusing the combo box first makes the Next traversal start from it, not from
            // whatever held focus.
            comboBox.Focus();
            comboBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
	}
}
