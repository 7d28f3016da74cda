/*
 * Draws a grouped bar chart with one series per interval in the view model's IntervalList, over
 * the axis labels the view model supplies. The view subscribes to each interval and to the list
 * itself, adding or dropping interval subscriptions as items come and go. A Points change on any
 * interval, or any list change, rebuilds the bars and their BarColliders. On mouse move, the bar
 * nearest the mouse X is outlined by one persistent highlight bar. The hovered interval and bar
 * index, or null and -1, are reported through SetSelectedPoint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Themes;
using Velvelio.App.Services.Graphs;
using Velvelio.App.ViewModels.Stats;
using ScottPlot.Plottable;

namespace Velvelio.Windows.Views.Stats
{
    public partial class StatsExpensesPerPeriodView : UserControl
    {
        /// <summary>
        /// The hovered bar, compared with != so refreshes and selection updates happen only on a
        /// change.
        /// </summary>
        private BarCollider? selectedBar;
        /// <summary>
        /// Reused for every hover; UpdateGraph hides it but never removes it, so it survives
        /// rebuilds.
        /// </summary>
        private readonly BarPlot highlightBar;

        /// <summary>
        /// Direct cast: a DataContext of another type throws InvalidCastException, while null
        /// yields null.
        /// </summary>
        public StatsExpensesPerPeriodViewModel? ViewModel => (StatsExpensesPerPeriodViewModel?)DataContext;

        private BarPlot[] barPlots = [];
        private List<BarCollider> barColliders = [];

        private readonly string highlightColor = "#ff7f0e";

        public StatsExpensesPerPeriodView()
        {
            InitializeComponent();

            var plot = myPlot.Plot;
            plot.Style(ThemeManager.Current.ApplicationTheme == ApplicationTheme.Dark ? ScottPlot.Style.Gray1 : ScottPlot.Style.Light1);

            plot.YAxis.TickLabelFormat("C", false);

            DataContextChanged += StatsView_DataContextChanged;

            myPlot.MouseMove += MyPlot_MouseMove;

            var color = ColorTranslator.FromHtml(highlightColor);
            // A single position and value, so index 0 can be overwritten on hover.
            highlightBar = plot.AddBar([0], [0], color);
            highlightBar.FillColor = Color.Transparent;
            highlightBar.BorderColor = color;
            highlightBar.BorderLineWidth = 2;
            highlightBar.IsVisible = false;

            // Runs before any DataContext is set, so this only clears state.
            UpdateGraph(); 
        }

        private void StatsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is StatsExpensesPerPeriodViewModel viewModel)
            {
                // Subscribes the intervals already present, since the list events only report
                // later additions.
                foreach (var point in viewModel.IntervalList)
                {
                    point.PropertyChanged += Interval_PropertyChanged;
                }

                viewModel.IntervalList.CollectionChanged += IntervalList_CollectionChanged;
            }
            // Redrawn for any new data context, so a null one clears the bars and their colliders.
            UpdateGraph();
        }

        private void IntervalList_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change subscriptions; Replace, Move and Reset leave them as they
            // are but still redraw below.
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    // Each item is cast to IntervalViewModel, so an item of another type throws
                    // here.
                    foreach(var point in e.NewItems)
                    {
                        ((StatsExpensesPerPeriodViewModel.IntervalViewModel)point).PropertyChanged += Interval_PropertyChanged;
                    }
                }
            }
            else if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    // Removed intervals are unsubscribed so their later changes no longer trigger
                    // redraws.
                    foreach (var point in e.OldItems)
                    {
                        ((StatsExpensesPerPeriodViewModel.IntervalViewModel)point).PropertyChanged -= Interval_PropertyChanged;
                    }
                }
            }
            UpdateGraph();
        }

        private void Interval_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Points changes redraw; other interval properties are ignored.
            if (e.PropertyName == nameof(StatsExpensesPerPeriodViewModel.IntervalViewModel.Points))
            {
                UpdateGraph();
            }
        }


        private void UpdateGraph()
        {
            var plot = myPlot.Plot;

            // Clears the old series and colliders first, so every early return below leaves an
            // empty chart with no hover target.
            foreach (var bp in barPlots) { plot.Remove(bp); }
            highlightBar.IsVisible = false;
            selectedBar = null;
            barPlots = [];
            barColliders = [];

            if (ViewModel is null) return;

            // The view model decides whether there is anything to plot; when it says no, the chart
            // stays cleared.
            if (!ViewModel.HasDataToShow)
            {
                return;
            }

            // Every interval becomes a series, with no visibility filter.
            var dataToShow = ViewModel.IntervalList;

            var labelsX = ViewModel.GetAxisLabels();
            var intervalsCount = labelsX.Length;

            var labels = new string[dataToShow.Count];

            var ysGroup = new double[dataToShow.Count][];
            // Passed to AddBarGroups as the error bars, all zero; the colors are set in the loop below.
            var yErrorsGroup = new double[dataToShow.Count][];

            for (int i = 0; i < dataToShow.Count; i++)
            {
                labels[i] = dataToShow[i].Label;

                // Sized by the label count; slots that no point fills stay at 0.
                ysGroup[i] = new double[intervalsCount];
                yErrorsGroup[i] = new double[intervalsCount];

                var point = dataToShow[i];
                for(int n = 0; n < point.Points.Count; n++)
                {
                    Velvelio.App.Services.Graphs.Point p = point.Points[n];
                    // The n-th point fills the n-th label's slot.
                    ysGroup[i][n] = (double)p.Amount;
                }
            }

            // One BarPlot per interval, in list order, so barPlots[i] matches IntervalList[i] and
            // a collider's SeriesIndex.
            barPlots = plot.AddBarGroups(labelsX, labels, ysGroup, yErrorsGroup);
            for (int i = 0; i < barPlots.Length; i++)
            {
                barPlots[i].BorderLineWidth = 0;
                barPlots[i].Color = ColorTranslator.FromHtml(dataToShow[i].Color);
            }

            // Colliders are built from the final bar geometry so that hover tests match what is
            // drawn.
            barColliders = BarCollider.FromBarPlots(barPlots);

            plot.SetAxisLimits(yMin: 0);
            plot.AxisAuto();

            // Keeps the outline drawn over the newly added bars.
            plot.MoveLast(highlightBar);

            myPlot.Refresh();
        }

        private void MyPlot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only X is used, so a bar is chosen by horizontal position alone.
            double mouseX = myPlot.GetMouseCoordinates().x;

            var bar = BarCollider.GetNearest(barColliders, mouseX);

            if(bar != selectedBar)
            {
                selectedBar = bar;
                if (bar != null)
                {
                    var barPlot = barPlots[bar.SeriesIndex];

                    highlightBar.IsVisible = true; 
                    var i = bar.BarIndex;

                    // Copying width, offset, position, value, base and value offset makes the
                    // outline match the hovered bar exactly.
                    highlightBar.BarWidth = barPlot.BarWidth;
                    highlightBar.PositionOffset = barPlot.PositionOffset;
                    highlightBar.Positions[0] = barPlot.Positions[i];
                    highlightBar.Values[0] = barPlot.Values[i];
                    highlightBar.ValueBase = barPlot.ValueBase;
                    highlightBar.ValueOffsets[0] = barPlot.ValueOffsets[i];

                    var vm = ViewModel!;
                    // The hovered interval is looked up by SeriesIndex, which is valid because
                    // series were added in IntervalList order.
                    vm.SetSelectedPoint(vm.IntervalList[bar.SeriesIndex], bar.BarIndex);
                }
                else
                {
                    highlightBar.IsVisible = false;
                    // Null with -1 tells the view model that no bar is hovered.
                    ViewModel!.SetSelectedPoint(null, -1);
                }

                myPlot.Refresh();
            }
        }
    }
}
