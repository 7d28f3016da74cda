// Stand-in for ScottPlot 4 (not served by any registry here): a pie or donut chart.
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Color = System.Drawing.Color;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// Slices go clockwise from the top, sized by their share of the total, filling the data area.
    /// </summary>
    public class PiePlot : IPlottable, IRenderable
    {
        internal PiePlot(double[] values, Color[] sliceFillColors)
        {
            Values = values;
            SliceFillColors = sliceFillColors;
        }

        public double[] Values { get; set; }

        /// <summary>
        /// Colors by slice, reused from the start when there are fewer colors than slices.
        /// </summary>
        public Color[] SliceFillColors { get; set; }

        /// <summary>
        /// Slice names. As in ScottPlot, they appear only in a legend, which this stand-in does not draw.
        /// </summary>
        public string[] SliceLabels { get; set; }

        /// <summary>
        /// Size of the hole as a fraction of the radius; 0 draws a full pie.
        /// </summary>
        public double DonutSize { get; set; }
        public bool IsVisible { get; set; } = true;

        (double XMin, double XMax, double YMin, double YMax)? IRenderable.GetLimits() => null;

        void IRenderable.Render(RenderContext context)
        {
            double total = Values.Where(v => v > 0).Sum();
            if (total <= 0 || SliceFillColors.Length == 0) return;

            var rect = context.DataRect;
            var center = new System.Windows.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            double radius = Math.Min(rect.Width, rect.Height) * 0.45;
            if (radius <= 0) return;

            double start = 0;
            for (int i = 0; i < Values.Length; i++)
            {
                if (Values[i] <= 0) continue;

                double fraction = Values[i] / total;
                var fill = RenderContext.ToBrush(SliceFillColors[i % SliceFillColors.Length]);

                if (fraction >= 1)
                {
                    context.Add(new Ellipse { Width = radius * 2, Height = radius * 2, Fill = fill }, center.X - radius, center.Y - radius);
                    break;
                }

                double end = start + fraction * 2 * Math.PI;
                var figure = new PathFigure { StartPoint = center, IsClosed = true };
                figure.Segments.Add(new LineSegment(PointAt(center, radius, start), true));
                figure.Segments.Add(new ArcSegment(PointAt(center, radius, end), new System.Windows.Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true));
                context.Layer.Children.Add(new Path { Data = new PathGeometry(new[] { figure }), Fill = fill });

                start = end;
            }

            if (DonutSize > 0)
            {
                double hole = radius * DonutSize;
                context.Add(new Ellipse { Width = hole * 2, Height = hole * 2, Fill = context.DataBackground }, center.X - hole, center.Y - hole);
            }
        }

        /// <summary>
        /// The point of the circle at the given angle, measured clockwise from the top.
        /// </summary>
        private static System.Windows.Point PointAt(System.Windows.Point center, double radius, double angle)
            => new(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
    }
}
