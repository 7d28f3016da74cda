/*
 * Builds a grid with one user column plus one column per workstation in the view model, and binds
 * each workstation cell to the cash-register object the view model returns for that user and
 * workstation pair. Columns are rebuilt when the DataContext becomes a
 * ConfigAssignedCashRegisterViewModel and again each time that view model raises Refreshed. The
 * Refreshed handler moves from the old view model to the new one. Selecting a cell looks up the
 * same pair again and stores the result in the view model's SelectedCell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.Windows.Views.Config;

/// <summary>
/// Interaction logic for ConfigAssignedCashRegisterView.xaml
/// </summary>
public partial class ConfigAssignedCashRegisterView : UserControl
{
    /// <summary>
    /// Created once in the constructor and added back on every rebuild, so the same column instance
    /// is kept across refreshes.
    /// </summary>
    private readonly DataGridColumn nameColumn;

    public ConfigAssignedCashRegisterView()
    {
        InitializeComponent();

        nameColumn = new DataGridTemplateColumn
        {
            Header = ":User:   Operador",
            MaxWidth = 200,
            Width = 120,
            CellTemplate = (DataTemplate)Resources["UsersAvatarCellTemplate"]
        };
        // This overrides the Width of 120 set just above, so the column sizes to its content up to
        // MaxWidth 200.
        nameColumn.Width = DataGridLength.Auto;
        nameColumn.HeaderTemplate = (DataTemplate)Resources["UsersHeaderTemplate"];

        DataContextChanged += ConfigAssignedCashRegisterView_DataContextChanged;
    }

    private void RegenerateColumns()
    {
        if (ViewModel is null)
            return;

        // Clearing everything, including nameColumn, before adding columns back keeps repeated
        // refreshes from duplicating columns.
        dataGrid.Columns.Clear();
        dataGrid.Columns.Add(nameColumn);
        
        // Workstation columns follow the order of ViewModel.Workstations. An empty list leaves
        // only the user column.
        foreach (var workstation in ViewModel.Workstations)
        {
            var workstationColumn = new WorkstationColumn(ViewModel, workstation)
            {
                Width = DataGridLength.Auto,
                Header = $":Desktop:   {workstation.Name}",
                HeaderTemplate = (DataTemplate)Resources["WorkstationsHeaderTemplate"],
                CellTemplate = (DataTemplate)Resources["ComboBoxCellTemplate"]
            };

            dataGrid.Columns.Add(workstationColumn);
        }
    }


    private void VM_Refreshed(object sender, EventArgs e)
    {
        RegenerateColumns();
    }

    private void ConfigAssignedCashRegisterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        if (args.OldValue is ConfigAssignedCashRegisterViewModel oldViewModel)
        {
            // Detaching here stops a replaced view model from rebuilding this view's columns.
            oldViewModel.Refreshed -= VM_Refreshed;
        }

        if (args.NewValue is ConfigAssignedCashRegisterViewModel viewModel)
        {
            viewModel.Refreshed += VM_Refreshed;
            RegenerateColumns();
        }
    }

    public ConfigAssignedCashRegisterViewModel? ViewModel => DataContext as ConfigAssignedCashRegisterViewModel;

    private class WorkstationColumn : DataGridTemplateColumn
    {
        private readonly ConfigAssignedCashRegisterViewModel baseVM;
        public WorkstationColumn(ConfigAssignedCashRegisterViewModel baseVM, Workstation workstation)
        {
            this.baseVM = baseVM;
            Workstation = workstation;
        }

        /// <summary>
        /// Swaps the cell's DataContext and the presenter's Content from the row's UserViewModel to
        /// the per-cell object, so the cell template binds to the cash register instead.
        /// </summary>
        protected override FrameworkElement? GenerateElement(DataGridCell cell, object dataItem)
        {
            Console.WriteLine(CellTemplate);
            var result = base.GenerateElement(cell, dataItem);

            if (result is null)
                return null;

            // Rows that are not UserViewModel, and elements that are not a ContentPresenter, keep
            // the default row-bound content.
            if (dataItem is UserViewModel vm)
            {
                if (result is ContentPresenter presenter)
                {
                    var cellVm = baseVM.GetCashRegister(vm.Model, Workstation);
                    result.DataContext = cellVm;
                    BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding
                    {
                        Source = cellVm
                    });
                }
            }

            return result;
        }

        public Workstation Workstation { get; }
    }

    private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ViewModel is null)
            return;

        // Only the first selected cell is used. With no selection, SelectedCell is cleared.
        if (dataGrid.SelectedCells.Count == 0)
        {
            ViewModel.SelectedCell = null;
            return;
        }

        var cellInfo = dataGrid.SelectedCells[0];
        if (cellInfo.Item is UserViewModel user &&
            cellInfo.Column is WorkstationColumn column)
        {
            ViewModel.SelectedCell = ViewModel.GetCashRegister(user.Model, column.Workstation);
        }
        else
        {
            // This branch covers the user column, whose column is not a WorkstationColumn.
            ViewModel.SelectedCell = null;
        }
    }
}
