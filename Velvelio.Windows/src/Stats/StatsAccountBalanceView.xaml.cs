/*
 * Draws an account's running balance over time as one ScottPlot scatter line, with dates on X as
 * OLE automation values and currency on Y. A hollow orange marker follows the data point nearest
 * the mouse. Whenever that nearest index changes, the view pushes it to the view model's
 * SelectedPointIndex. Within 20 pixels of the point the cursor becomes a hand, and a left click
 * then runs OpenCurrentPointCommand. The line is rebuilt when the DataContext becomes the balance
 * view model, and again whenever that view model raises PropertyChanged for Points.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Themes;
using Velvelio.App.ViewModels.Stats;
using ScottPlot.Plottable;

namespace Velvelio.Windows.Views.Stats
{
    public partial class StatsAccountBalanceView : UserControl
    {
        /// <summary>
        /// The blue that is used to create the plot color, note that this is not a themed color. Blue is just blue.
        /// </summary>
        private readonly string plotColor = "#1f77b4";

        /// <summary>
        /// The color of the highlighted point. (the one that is under the mouse)
        /// </summary>
        private readonly string highlightColor = "#ff7f0e";

        /// <summary>
        /// The only data series, created empty in the constructor; UpdateGraph refills it in place
        /// with Update rather than adding a new plottable.
        /// </summary>
        private readonly ScottPlot.Plottable.ScatterPlot myScatterPlot;
        private readonly MarkerPlot highlightedPoint;
        /// <summary>
        /// Starts at -1, which matches no point index, so the first move over data counts as a
        /// change and triggers a refresh and a selection update.
        /// </summary>
        private int lastHighlightedIndex = -1;

        /// <summary>
        /// How many pixels mouse needs to be away from the point in order to be considered it as pointing 
        /// </summary>
        private readonly double selectionDistance = 20;

        /// <summary>
        /// Written by MouseMove and read by LeftClicked, so a click only opens a point while the
        /// cursor shows the hand.
        /// </summary>
        private bool mouseIsOverElement = false;

        public StatsAccountBalanceView()
        {
            InitializeComponent();

            var plot = myPlot.Plot;
            // The theme is read only here, so the plot keeps this style for the life of the
            // control.
            plot.Style(ThemeManager.Current.ApplicationTheme == ApplicationTheme.Dark ? ScottPlot.Style.Gray1 : ScottPlot.Style.Light1);

            // Empty arrays mean nothing is drawn until UpdateGraph supplies points.
            myScatterPlot = plot.AddScatter([], [], lineWidth: 3, markerSize: 8);
            myScatterPlot.Color = ColorTranslator.FromHtml(plotColor);

            var color = ColorTranslator.FromHtml(highlightColor);
            // Placed at (0,0) and hidden; MouseMove moves it onto the nearest point before showing
            // it.
            highlightedPoint = plot.AddPoint(0, 0, color: color);
            highlightedPoint.MarkerSize = 14;
            highlightedPoint.MarkerShape = ScottPlot.MarkerShape.openCircle;
            highlightedPoint.MarkerLineWidth = 2;
            highlightedPoint.IsVisible = false;


            // X values are OADate doubles (see UpdateGraph), so ticks are rendered as dates.
            plot.XAxis.DateTimeFormat(true);
            // "C" shows ticks as currency in the current culture; false marks it as a numeric
            // format, not a date format.
            plot.YAxis.TickLabelFormat("C", false);

            DataContextChanged += StatsView_DataContextChanged;


            myPlot.MouseMove += MyPlot_MouseMove;
            myPlot.LeftClicked += MyPlot_LeftClicked;
            
        }

        private void MyPlot_LeftClicked(object? sender, EventArgs e)
        {
            // All three conditions are needed: a bound view model, the cursor within
            // selectionDistance of a point, and a selection already reported by MouseMove.
            if (ViewModel is not null && mouseIsOverElement && ViewModel.SelectedPoint is not null)
            {
                ViewModel.OpenCurrentPointCommand.Execute(null);
            }
        }

        private void StatsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other DataContext types, including null, leave the plot as it is.
            if (e.NewValue is StatsAccountBalanceViewModel viewModel)
            {
                UpdateGraph();
                viewModel.PropertyChanged += VM_PropertyChanged;
            }
        }

        private void VM_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StatsAccountBalanceViewModel.Points))
            {
                UpdateGraph();
            }
        }

        public StatsAccountBalanceViewModel? ViewModel => (StatsAccountBalanceViewModel?)DataContext;

        private void UpdateGraph()
        {
            var plot = myPlot.Plot;

            highlightedPoint.IsVisible = false;
            myScatterPlot.IsVisible = false;

            // Both series are hidden first and only the line is shown again, and only when there
            // are points; the marker returns on the next mouse move.
            if(ViewModel is null) return;

            var points = ViewModel.Points;

            if (points.Count > 0) {

                // OADate turns each date into a day count as a double, with the time of day as the
                // fraction, so the scatter can use it as X.
                var xArray = points.Select(x => x.Date.ToOADate()).ToArray();
                var yArray = points.Select(x => (double)x.RunningSum).ToArray();

                myScatterPlot.Update(xArray, yArray);
                myScatterPlot.IsVisible = true;

                // Rescales both axes to the new data before the redraw.
                plot.AxisAuto();
                myPlot.Refresh();
            }
        }

        /// <summary>
        /// If the point under mouse is not the one that is already highlighted, highlight the new one.
        /// </summary>
        private void MyPlot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Without data there is nothing to hover, so the hover state and the hand cursor are
            // cleared.
            if (!myScatterPlot.IsVisible || myScatterPlot.Xs.Length == 0)
            {
                mouseIsOverElement = false;
                myPlot.Cursor = null;
                return;
            }

            // Mouse position in axis units, which is what GetPointNearest compares against.
            var m = myPlot.GetMouseCoordinates();
            var mouseX = m.x;
            var mouseY = m.y;

            var pxPerUnitX = myPlot.Plot.XAxis.Dims.PxPerUnit;
            var pxPerUnitY = myPlot.Plot.YAxis.Dims.PxPerUnit;

            // The px-per-unit ratio makes distance follow the screen: with 2 px per X unit and 0.5
            // px per Y unit the ratio is 4, so one X unit weighs like four Y units.
            var nearest = myScatterPlot.GetPointNearest(mouseX, mouseY, pxPerUnitX / pxPerUnitY);
            var x = nearest.x;
            var y = nearest.y;

            // The marker is moved on every call, but a redraw happens only when the index changes,
            // because the same index means the same coordinates.
            highlightedPoint.X = x;
            highlightedPoint.Y = y;
            highlightedPoint.IsVisible = true;

            if (lastHighlightedIndex != nearest.index)
            {
                lastHighlightedIndex = nearest.index;

                myPlot.Refresh();

                var vm = ViewModel;
                if (vm is not null)
                {
                    // The click handler depends on the view model turning this index into
                    // SelectedPoint.
                    vm.SelectedPointIndex = nearest.index;
                }
            }

            (float x, float y) mousePixel = myPlot.GetMousePixel();
            // Both positions are converted to pixels so the hover radius is a fixed screen
            // distance whatever the zoom.
            var mousePixelX = mousePixel.x;
            var mousePixelY = mousePixel.y;
            (float x, float y) scatterPixel = myPlot.Plot.GetPixel(x, y);
            var scatterPixelX = scatterPixel.x;
            var scatterPixelY = scatterPixel.y;


            // Example: point at (100,50), mouse at (112,66) gives dx 12 and dy 16, so the distance
            // is 20, which equals selectionDistance and counts as over.
            var distance = PointDistance(scatterPixelX, scatterPixelY, mousePixelX, mousePixelY);
            mouseIsOverElement = distance <= selectionDistance;

            myPlot.Cursor = mouseIsOverElement ? System.Windows.Input.Cursors.Hand : null;
        }

        /// <summary>
        /// Euclidean distance; the first pair of parameters is reused to hold the differences.
        /// </summary>
        private static double PointDistance(double x1, double y1, double x2, double y2)
        {
            x1 -= x2;
            y1 -= y2;
            return Math.Sqrt(x1 * x1 + y1 * y1);
        }
    }
}
