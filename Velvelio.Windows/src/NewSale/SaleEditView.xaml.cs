/*
 * Adds keyboard shortcuts and focus handling to the sale editing screen. Whenever the DataContext
 * changes, the view moves its PropertyChanged subscription from the old SaleEditViewModel to the
 * new one and focuses its first element. Through that subscription, the notes box gets focus
 * whenever IsNotesVisible turns true. A PreviewKeyDown handler maps Ctrl and Ctrl+Shift key
 * combinations to saving, toggling the new-vehicle flag, or moving focus between the lines,
 * payments, general info, notes and client sections.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.ViewModels.NewSale;
using Velvelio.Windows.Views.NewSale.Lines;
using Velvelio.Windows.Views.NewSale.Payments;

namespace Velvelio.Windows.Views.NewSale;

/// <summary>
/// Interaction logic for SaleEditView.xaml
/// </summary>

public partial class SaleEditView : UserControl
{
    public SaleEditView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }
    /// <summary>
    /// A DataContext that is not a SaleEditViewModel is skipped by both checks, so only view models
    /// of that type ever keep this view subscribed.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        SaleEditViewModel? newDataContext = e.NewValue as SaleEditViewModel;
        if (newDataContext is not null)
        {
            newDataContext.PropertyChanged += DataContext_PropertyChanged;
        }
        SaleEditViewModel? oldDataContext = e.OldValue as SaleEditViewModel;
        if (oldDataContext is not null)
        {
            oldDataContext.PropertyChanged -= DataContext_PropertyChanged;
        }

        // Important: also focus when changing the DataContext while another `PreviewKeyDown`
        // event may have remained unresolved, e.g. during creation of a new entity
        this.FocusFirstElement();
    }

    /// <summary>
    /// Only SaleEditViewModel instances are subscribed in OnDataContextChanged, so the sender cast
    /// here holds. Hiding the notes does not move focus.
    /// </summary>
    private void DataContext_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var viewModel = (SaleEditViewModel)sender!;

        if (e.PropertyName == nameof(viewModel.IsNotesVisible) && viewModel.IsNotesVisible)
        {
            notesTextBox.FocusForReal();
        }
    }

    /// <summary>
    /// Preview events tunnel down before the focused child sees the key, so these shortcuts work
    /// from any field. Setting Handled stops the child from acting on the key. This handler assumes
    /// the DataContext is a SaleEditViewModel.
    /// </summary>
    private void SaleEditView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        bool isCtrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        var viewModel = (SaleEditViewModel)DataContext;

        if (isCtrlPressed && !isShiftPressed)
        {
            if (e.Key == Key.Enter)
            {
                viewModel.SaveCommand.Execute(null);
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                linesTableView.FocusFirstElement();
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                paymentsTableView.FocusFirstElement();
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                generalInfoView.FocusFirstElement();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // The notes box is made visible before it is focused, because a hidden control
                // cannot take focus.
                viewModel.IsNotesVisible = true;
                notesTextBox.FocusForReal();
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                clientInfoView.FocusClientNameTextBox();
                e.Handled = true;
            }
        }
        else if (isCtrlPressed && isShiftPressed && e.Key == Key.Space)
        {
            // Ctrl+Shift+Space toggles the new-vehicle flag, while Ctrl+Space alone focuses the
            // client name box.
            viewModel.GeneralInfo.ToggleIsNewVehicleCommand.Execute(null);
            e.Handled = true;
        }
    }
}
