/*
 * Draws the expenses of a BusinessStatusViewModel as a donut chart. The constructor builds one pie
 * plottable that is then reused. DataContextChanged moves the PropertyChanged subscription from
 * the old view model's ExpensesCard to the new one. That event and later ExpensesList changes both
 * lead to RefreshPieChart, which replaces the slice data and redraws.
 */
using HandyControl.Themes;

using CommunityToolkit.Mvvm.ComponentModel;

using Velvelio.App.ViewModels.Main;

using ScottPlot.Plottable;

using System.Linq;
using System.Windows;

namespace Velvelio.Windows.Views.Main;

/// <summary>
/// Interaction logic for BusinessStatusView.xaml
/// </summary>
public partial class BusinessStatusView
{
    /// <summary>
    /// Created once in the constructor and kept for the life of the view; RefreshPieChart swaps its
    /// arrays rather than adding new plottables.
    /// </summary>
    private readonly PiePlot piePlot;

    public BusinessStatusView()
    {
        InitializeComponent();

        // A single placeholder value of 1 makes the pie exist before any data arrives; the
        // DonutSize of 0.6 below turns it into a donut.
        piePlot = expensesPlot.Plot.AddPie(new double[] { 1 });
        piePlot.DonutSize = 0.6;
        // The style is chosen only once, from the theme in effect when the view is constructed.
        expensesPlot.Plot.Style(HandyControl.Themes.ThemeManager.Current.ApplicationTheme is ApplicationTheme.Dark ? ScottPlot.Style.Gray1 : ScottPlot.Style.Light1);

        expensesPlot.Configuration.Zoom = false;
        expensesPlot.Configuration.Pan = false;

        DataContextChanged += BusinessStatusView_DataContextChanged;
    }

    public BusinessStatusViewModel ViewModel => DataContext as BusinessStatusViewModel;

    public ExpensesCard ExpensesCard => ViewModel?.ExpensesCard;

    private void BusinessStatusView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is BusinessStatusViewModel vm)
        {
            vm.ExpensesCard.PropertyChanged += ExpensesCard_PropertyChanged;
        }

        if (e.OldValue is BusinessStatusViewModel oldVm)
        {
            oldVm.ExpensesCard.PropertyChanged -= ExpensesCard_PropertyChanged;
        }

        // Runs even when the new context is not a BusinessStatusViewModel; RefreshPieChart then
        // returns early because ExpensesCard is null.
        RefreshPieChart();
    }

    private void ExpensesCard_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change of the ExpensesList property triggers a redraw; other card properties are
        // ignored.
        if (e.PropertyName == nameof(ExpensesCard.ExpensesList))
        {
            RefreshPieChart();
        }
    }

    private void RefreshPieChart()
    {
        if (ExpensesCard is null)
        {
            return;
        }

        var list = ExpensesCard.ExpensesList;

        // An empty list hides the chart rather than drawing an empty pie; piePlot keeps its
        // previous slices until data returns.
        if (list.Count == 0)
        {
            expensesPlot.Visibility = Visibility.Collapsed;
            return;
        }

        expensesPlot.Visibility = Visibility.Visible;

        // All three arrays are built from the same list in the same order, so index i gives the
        // color, label and value of one expense; each Color must be an HTML color string such as
        // #FF8800.
        piePlot.SliceFillColors = list.Select(x => System.Drawing.ColorTranslator.FromHtml(x.Color)).ToArray();
        piePlot.SliceLabels = list.Select(x => x.Name).ToArray();
        piePlot.Values = list.Select(x => (double)x.Amount).ToArray();
        expensesPlot.Refresh(lowQuality: false);
    }
}
