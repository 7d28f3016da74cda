// Stand-in for ScottPlot 4 (not served by any registry here): points joined by a line.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using Color = System.Drawing.Color;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// Points in the given order, joined by a line and marked with filled circles.
    /// </summary>
    public class ScatterPlot : IPlottable, IRenderable
    {
        internal ScatterPlot(double[] xs, double[] ys)
        {
            Xs = xs;
            Ys = ys;
        }

        public double[] Xs { get; private set; }
        internal double[] Ys { get; private set; }
        internal double LineWidth { get; set; } = 1;
        internal double MarkerSize { get; set; } = 5;

        public Color Color { get; set; }
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Replaces the points.
        /// </summary>
        public void Update(double[] xs, double[] ys)
        {
            Xs = xs;
            Ys = ys;
        }

        /// <summary>
        /// The point closest to (x, y). xyRatio is the X pixels-per-unit over the Y one, so the
        /// distance is judged as on screen. With no points the index is -1 and the coordinates NaN.
        /// </summary>
        public (double x, double y, int index) GetPointNearest(double x, double y, double xyRatio = 1)
        {
            double ratioSquared = xyRatio * xyRatio;
            double closest = double.PositiveInfinity;
            int index = -1;

            for (int i = 0; i < Xs.Length; i++)
            {
                double dx = Xs[i] - x;
                double dy = Ys[i] - y;
                double distance = dx * dx * ratioSquared + dy * dy;
                if (distance < closest)
                {
                    closest = distance;
                    index = i;
                }
            }

            return index < 0 ? (double.NaN, double.NaN, -1) : (Xs[index], Ys[index], index);
        }

        (double XMin, double XMax, double YMin, double YMax)? IRenderable.GetLimits()
        {
            if (Xs.Length == 0) return null;
            return (Xs.Min(), Xs.Max(), Ys.Min(), Ys.Max());
        }

        void IRenderable.Render(RenderContext context)
        {
            var brush = RenderContext.ToBrush(Color);
            var points = Xs.Zip(Ys, context.GetPixel).ToList();

            if (LineWidth > 0 && points.Count > 1)
            {
                context.Layer.Children.Add(new Polyline
                {
                    Points = new PointCollection(points),
                    Stroke = brush,
                    StrokeThickness = LineWidth,
                    StrokeLineJoin = PenLineJoin.Round,
                });
            }

            if (MarkerSize > 0)
            {
                foreach (var point in points)
                {
                    var marker = new Ellipse { Width = MarkerSize, Height = MarkerSize, Fill = brush };
                    context.Add(marker, point.X - MarkerSize / 2, point.Y - MarkerSize / 2);
                }
            }
        }
    }
}
