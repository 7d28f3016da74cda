// Stand-in for ScottPlot 4 (not served by any registry here): a plot, its series, axes and drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ScottPlot.Plottable;
using ScottPlot.Styles;
using Brush = System.Windows.Media.Brush;
using Color = System.Drawing.Color;

namespace ScottPlot
{
    /// <summary>
    /// Series drawn in the order they were added, over a grid with tick labels on the left and bottom.
    /// </summary>
    public class Plot
    {
        private const double MarginTop = 10, MarginRight = 15, TickLabelGap = 6, TickFontSize = 12;

        /// <summary>
        /// The Category10 palette, handed out in turn to series added without a color.
        /// </summary>
        private static readonly Color[] Palette = new[]
        {
            "#1f77b4", "#ff7f0e", "#2ca02c", "#d62728", "#9467bd",
            "#8c564b", "#e377c2", "#7f7f7f", "#bcbd22", "#17becf",
        }.Select(ColorTranslator.FromHtml).ToArray();

        private readonly List<IPlottable> plottables = new();
        private IStyle style = global::ScottPlot.Style.Light1;
        private int nextColor;

        /// <summary>
        /// Set by AddPie: no axes, grid or frame, and the data area takes the whole control.
        /// </summary>
        private bool frameless;

        public Axis XAxis { get; } = new(false);
        public Axis YAxis { get; } = new(true);

        public void Style(IStyle style)
        {
            this.style = style;
        }

        public ScatterPlot AddScatter(double[] xs, double[] ys, float lineWidth = 1, float markerSize = 5)
        {
            var scatter = new ScatterPlot(xs, ys) { Color = NextColor(), LineWidth = lineWidth, MarkerSize = markerSize };
            plottables.Add(scatter);
            return scatter;
        }

        public MarkerPlot AddPoint(double x, double y, Color? color = null)
        {
            var marker = new MarkerPlot { X = x, Y = y, Color = color ?? NextColor() };
            plottables.Add(marker);
            return marker;
        }

        public BarPlot AddBar(double[] values, double[] positions, Color? color = null)
        {
            var bar = new BarPlot(positions, values) { Color = color ?? NextColor() };
            plottables.Add(bar);
            return bar;
        }

        /// <summary>
        /// One bar series per row of ys, side by side within each group; group g sits at X = g and
        /// is labelled groupLabels[g] on the X axis. yErr gives error bar sizes (null for none).
        /// seriesLabels name the series for a legend, which this stand-in does not draw.
        /// </summary>
        public BarPlot[] AddBarGroups(string[] groupLabels, string[] seriesLabels, double[][] ys, double[][] yErr)
        {
            const double groupWidth = 0.8, barFraction = 0.8;
            double seriesWidth = groupWidth / ys.Length;

            var bars = new BarPlot[ys.Length];
            for (int i = 0; i < ys.Length; i++)
            {
                var positions = Enumerable.Range(0, ys[i].Length).Select(p => (double)p).ToArray();
                bars[i] = new BarPlot(positions, ys[i])
                {
                    ValueErrors = yErr?[i],
                    BarWidth = seriesWidth * barFraction,
                    PositionOffset = i * seriesWidth,
                    Color = NextColor(),
                };
                plottables.Add(bars[i]);
            }

            var groupPositions = Enumerable.Range(0, groupLabels.Length).Select(g => g + (groupWidth - seriesWidth) / 2).ToArray();
            XAxis.SetManualTicks(groupPositions, groupLabels);

            return bars;
        }

        public PiePlot AddPie(double[] values)
        {
            var pie = new PiePlot(values, Palette);
            plottables.Add(pie);
            frameless = true;
            return pie;
        }

        public void Remove(IPlottable plottable)
        {
            plottables.Remove(plottable);
        }

        /// <summary>
        /// Moves the plottable to the end, so it is drawn over the others.
        /// </summary>
        public void MoveLast(IPlottable plottable)
        {
            if (plottables.Remove(plottable))
                plottables.Add(plottable);
        }

        /// <summary>
        /// Fits both axes to the visible data, leaving 5% spare width and 10% spare height.
        /// Without data the limits stay as they are.
        /// </summary>
        public void AxisAuto()
        {
            var limits = plottables
                .Where(p => p.IsVisible)
                .Select(p => ((IRenderable)p).GetLimits())
                .Where(l => l.HasValue)
                .Select(l => l.Value)
                .ToList();
            if (limits.Count == 0) return;

            Fit(XAxis.Dims, limits.Min(l => l.XMin), limits.Max(l => l.XMax), 0.05);
            Fit(YAxis.Dims, limits.Min(l => l.YMin), limits.Max(l => l.YMax), 0.1);
        }

        private static void Fit(AxisDimensions dims, double min, double max, double margin)
        {
            if (double.IsNaN(min) || double.IsNaN(max)) return;

            double spare = max > min ? (max - min) * margin / 2 : 1;
            dims.Min = min - spare;
            dims.Max = max + spare;
        }

        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null)
        {
            XAxis.Dims.Min = xMin ?? XAxis.Dims.Min;
            XAxis.Dims.Max = xMax ?? XAxis.Dims.Max;
            YAxis.Dims.Min = yMin ?? YAxis.Dims.Min;
            YAxis.Dims.Max = yMax ?? YAxis.Dims.Max;
        }

        /// <summary>
        /// Pixel position, relative to the control, of a point given in axis units.
        /// </summary>
        public (float x, float y) GetPixel(double x, double y)
            => ((float)XAxis.Dims.GetPixel(x), (float)YAxis.Dims.GetPixel(y));

        internal (double x, double y) GetCoordinate(double pixelX, double pixelY)
            => (XAxis.Dims.GetUnit(pixelX), YAxis.Dims.GetUnit(pixelY));

        /// <summary>
        /// Moves the axis limits by a mouse drag of the given pixels, so the data follows the mouse.
        /// </summary>
        internal void Pan(double dxPixels, double dyPixels)
        {
            double dx = dxPixels / XAxis.Dims.PxPerUnit;
            double dy = dyPixels / YAxis.Dims.PxPerUnit;
            SetAxisLimits(XAxis.Dims.Min - dx, XAxis.Dims.Max - dx, YAxis.Dims.Min + dy, YAxis.Dims.Max + dy);
        }

        /// <summary>
        /// Scales the axis limits around a pixel position; a factor above 1 zooms in.
        /// </summary>
        internal void Zoom(double factor, double pixelX, double pixelY)
        {
            var (x, y) = GetCoordinate(pixelX, pixelY);
            SetAxisLimits(
                x - (x - XAxis.Dims.Min) / factor, x + (XAxis.Dims.Max - x) / factor,
                y - (y - YAxis.Dims.Min) / factor, y + (YAxis.Dims.Max - y) / factor);
        }

        /// <summary>
        /// Redraws everything on the canvas for a control of the given size.
        /// </summary>
        internal void Render(Canvas canvas, double width, double height, bool lowQuality)
        {
            canvas.Children.Clear();
            canvas.Background = RenderContext.ToBrush(style.FigureBackgroundColor);
            RenderOptions.SetEdgeMode(canvas, lowQuality ? EdgeMode.Aliased : EdgeMode.Unspecified);
            if (width <= 0 || height <= 0) return;

            var tickBrush = RenderContext.ToBrush(style.TickLabelColor);
            List<(double Position, string Label)> xTicks = new(), yTicks = new();
            var yLabels = new List<TextBlock>();
            Rect dataRect;

            if (frameless)
            {
                dataRect = new Rect(0, 0, width, height);
            }
            else
            {
                double marginBottom = TickFontSize * 1.5 + TickLabelGap * 2;
                SetDataArea(YAxis.Dims, MarginTop, height - MarginTop - marginBottom);
                yTicks = YAxis.GetTicks(40);
                yLabels = yTicks.Select(t => TickLabel(t.Label, tickBrush)).ToList();

                double marginLeft = yLabels.Select(l => l.DesiredSize.Width).DefaultIfEmpty(0).Max() + TickLabelGap * 2;
                SetDataArea(XAxis.Dims, marginLeft, width - marginLeft - MarginRight);
                xTicks = XAxis.GetTicks(100);

                dataRect = new Rect(marginLeft, MarginTop, XAxis.Dims.DataSizePx, YAxis.Dims.DataSizePx);
            }

            var dataBackground = RenderContext.ToBrush(style.DataBackgroundColor);
            var background = new System.Windows.Shapes.Rectangle { Width = dataRect.Width, Height = dataRect.Height, Fill = dataBackground };
            Canvas.SetLeft(background, dataRect.X);
            Canvas.SetTop(background, dataRect.Y);
            canvas.Children.Add(background);

            if (!frameless)
            {
                var gridBrush = RenderContext.ToBrush(style.GridLineColor);
                foreach (var tick in xTicks)
                {
                    double x = XAxis.Dims.GetPixel(tick.Position);
                    canvas.Children.Add(new System.Windows.Shapes.Line { X1 = x, X2 = x, Y1 = dataRect.Top, Y2 = dataRect.Bottom, Stroke = gridBrush });
                }
                foreach (var tick in yTicks)
                {
                    double y = YAxis.Dims.GetPixel(tick.Position);
                    canvas.Children.Add(new System.Windows.Shapes.Line { X1 = dataRect.Left, X2 = dataRect.Right, Y1 = y, Y2 = y, Stroke = gridBrush });
                }
            }

            var context = new RenderContext
            {
                Layer = new Canvas { Clip = new RectangleGeometry(dataRect) },
                X = XAxis.Dims,
                Y = YAxis.Dims,
                DataRect = dataRect,
                DataBackground = dataBackground,
            };
            canvas.Children.Add(context.Layer);
            foreach (var plottable in plottables.Where(p => p.IsVisible))
                ((IRenderable)plottable).Render(context);

            if (frameless) return;

            var frame = new System.Windows.Shapes.Rectangle
            {
                Width = dataRect.Width,
                Height = dataRect.Height,
                Stroke = RenderContext.ToBrush(style.FrameColor),
            };
            Canvas.SetLeft(frame, dataRect.X);
            Canvas.SetTop(frame, dataRect.Y);
            canvas.Children.Add(frame);

            for (int i = 0; i < yTicks.Count; i++)
            {
                var label = yLabels[i];
                Canvas.SetLeft(label, dataRect.Left - TickLabelGap - label.DesiredSize.Width);
                Canvas.SetTop(label, YAxis.Dims.GetPixel(yTicks[i].Position) - label.DesiredSize.Height / 2);
                canvas.Children.Add(label);
            }
            foreach (var tick in xTicks)
            {
                var label = TickLabel(tick.Label, tickBrush);
                Canvas.SetLeft(label, XAxis.Dims.GetPixel(tick.Position) - label.DesiredSize.Width / 2);
                Canvas.SetTop(label, dataRect.Bottom + TickLabelGap);
                canvas.Children.Add(label);
            }
        }

        private static void SetDataArea(AxisDimensions dims, double offset, double size)
        {
            dims.DataOffsetPx = offset;
            dims.DataSizePx = Math.Max(1, size);
        }

        /// <summary>
        /// A measured text block, so its size is known before it is placed.
        /// </summary>
        private static TextBlock TickLabel(string text, Brush foreground)
        {
            var label = new TextBlock { Text = text, Foreground = foreground, FontSize = TickFontSize };
            label.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return label;
        }

        private Color NextColor() => Palette[nextColor++ % Palette.Length];
    }
}
