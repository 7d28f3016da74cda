/*
 * Moves keyboard focus for quick-sale entry. The reference box is focused on construction and
 * again when it loads. Whenever the view model reports a new SelectedProduct, the price box takes
 * focus. DataContextChanged moves the PropertyChanged subscription from the old view model to the
 * new one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;

using Velvelio.App;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Main;

using System.ComponentModel;
using System.Windows;

namespace Velvelio.Windows.Views.Main;

/// <summary>
/// Interaction logic for QuickSaleView.xaml
/// </summary>
public partial class QuickSaleView
{
    public QuickSaleView()
    {
        InitializeComponent();

        DataContextChanged += QuickSaleView_DataContextChanged;

        // The same call runs again in ReferenceTextBox_Loaded once the box has loaded.
        FrameworkElementExtensions.FocusForReal(referenceTextBox);
    }

    /// <summary>
    /// Hard cast: a DataContext of any other type throws InvalidCastException, while null yields
    /// null.
    /// </summary>
    public QuickSaleViewModel ViewModel => (QuickSaleViewModel)DataContext;

    private void QuickSaleView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is QuickSaleViewModel oldValue)
        {
            // Detaching the replaced view model stops its SelectedProduct changes from moving
            // focus in this view.
            oldValue.PropertyChanged -= QuickSaleViewModel_PropertyChanged;
        }

        if (e.NewValue is QuickSaleViewModel newValue)
        {
            newValue.PropertyChanged += QuickSaleViewModel_PropertyChanged;
        }
    }

    private void QuickSaleViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(QuickSaleViewModel.SelectedProduct))
        {
            FrameworkElementExtensions.FocusForReal(priceTextBox);
        }
    }

    private void ReferenceTextBox_Loaded(object sender, RoutedEventArgs e)
    {
        FrameworkElementExtensions.FocusForReal(referenceTextBox);
    }
}
