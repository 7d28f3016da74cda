/*
 * Adds one currency column per account to a data grid, placed after a fixed marker column. The
 * columns are rebuilt when a new view model arrives or when its Rows property changes. Only the
 * inserted columns are tracked, so each rebuild removes those and leaves the columns declared in
 * XAML in place.
 */
using Velvelio.App.ViewModels.CashReport.Sales;
using Velvelio.Windows.Converters;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Velvelio.Windows.Views.CashReport.Sales;

public partial class SummaryTableTabView : UserControl
{
    /// <summary>
    /// Holds exactly the columns added by RefreshColumns, which are the only ones it removes.
    /// </summary>
    private readonly List<DataGridTextColumn> insertedColumns = new();

    public SummaryTableTabView()
    {
        InitializeComponent();
        DataContextChanged += UserControl_DataContextChanged;
    }

    private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e) => FrameworkElementExtensions.PreventDataGridFromCapturingMouseWheelEvents(sender, e);

    public SummaryTableTabViewModel? ViewModel => DataContext as SummaryTableTabViewModel;

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing the old view model stops its Rows changes from rebuilding this grid after
        // it is replaced.
        if (e.OldValue is SummaryTableTabViewModel oldVM)
        {
            oldVM.PropertyChanged -= ViewModel_PropertyChanged;
        }
        if (e.NewValue is SummaryTableTabViewModel newVM)
        {
            newVM.PropertyChanged += ViewModel_PropertyChanged;
            RefreshColumns();
        }
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SummaryTableTabViewModel.Rows))
        {
            RefreshColumns();
        }
    }

    private void RefreshColumns()
    {
        foreach (DataGridTextColumn column in insertedColumns)
        {
            _ = dataGrid.Columns.Remove(column);
        }
        insertedColumns.Clear();

        // Old columns are already gone at this point, so a missing view model or null Rows leaves
        // only the static columns.
        if (ViewModel == null || ViewModel.Rows == null) return;

        var style = (Style)FindResource("VelvelioDataGridCellRightStyle");
        var headerTemplate = (DataTemplate)FindResource("SuppliersHeaderTemplate");
        var headerStyle = (Style)FindResource("VelvelioDataGridColumnHeaderRightStyle");

        DecimalToForegroundColorConverter dynamicTextBlockColor = new();

        var rowsProperty = "PaymentsByAccount";

        int i = 0;
        // If the marker column is not in the grid, IndexOf returns -1 and insertion starts at
        // position 0.
        int index = dataGrid.Columns.IndexOf(columnBeforeDynamicColumns) + 1;
        // Headers come from Columns, but cells index PaymentsByAccount by position, so both lists
        // must share one order. For example, the third account (i = 2) binds PaymentsByAccount[2]
        // in every row.
        foreach (var account in ViewModel.Columns)
        {
            // A null value displays as a dash, and the cell's foreground binds the same value
            // through the converter.
            DataGridTextColumn column = new()
            {
                Header = account,
                HeaderTemplate = headerTemplate,
                HeaderStyle = headerStyle,
                Binding = new Binding($"{rowsProperty}[{i}]")
                {
                    StringFormat = "C",
                    TargetNullValue = "—",
                },
                CellStyle = new Style(typeof(DataGridCell), style)
                {
                    Setters =
                    {
                        new Setter(DataGridCell.ForegroundProperty, new Binding($"{rowsProperty}[{i}]")
                        {
                            Converter = dynamicTextBlockColor
                        })
                    }
                },
            };
            // Incrementing index keeps the new columns in the same order as the accounts.
            dataGrid.Columns.Insert(index++, column);
            insertedColumns.Add(column);

            i++;
        }
    }
}
