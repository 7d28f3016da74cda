// Stand-in for ScottPlot 4 (not served by any registry here): a single marked point.
using System.Drawing;
using System.Windows.Shapes;

namespace ScottPlot.Plottable
{
    public class MarkerPlot : IPlottable, IRenderable
    {
        public double X { get; set; }
        public double Y { get; set; }
        internal Color Color { get; set; }
        public double MarkerSize { get; set; } = 5;
        public MarkerShape MarkerShape { get; set; } = MarkerShape.filledCircle;

        /// <summary>
        /// Outline width of open shapes.
        /// </summary>
        public double MarkerLineWidth { get; set; } = 1;
        public bool IsVisible { get; set; } = true;

        (double XMin, double XMax, double YMin, double YMax)? IRenderable.GetLimits() => (X, X, Y, Y);

        void IRenderable.Render(RenderContext context)
        {
            if (double.IsNaN(X) || double.IsNaN(Y)) return;

            var brush = RenderContext.ToBrush(Color);
            var marker = new Ellipse { Width = MarkerSize, Height = MarkerSize };
            // Every shape but openCircle draws as a filled circle here; ScottPlot draws each
            // shape.
            if (MarkerShape == MarkerShape.openCircle)
            {
                marker.Stroke = brush;
                marker.StrokeThickness = MarkerLineWidth;
            }
            else
            {
                marker.Fill = brush;
            }

            var center = context.GetPixel(X, Y);
            context.Add(marker, center.X - MarkerSize / 2, center.Y - MarkerSize / 2);
        }
    }
}
