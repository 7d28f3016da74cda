// Stand-in for ScottPlot 4 (not served by any registry here): what every plotted series has.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ScottPlot.Plottable
{
    public interface IPlottable
    {
        bool IsVisible { get; set; }
    }

    /// <summary>
    /// Drawing and data limits of a plottable, for the Plot only.
    /// </summary>
    internal interface IRenderable
    {
        /// <summary>
        /// Null when the plottable has no data that axes should fit (such as a pie).
        /// </summary>
        (double XMin, double XMax, double YMin, double YMax)? GetLimits();

        void Render(RenderContext context);
    }

    /// <summary>
    /// Where a plottable draws: a canvas clipped to the data area, with the axes to map units to pixels.
    /// </summary>
    internal class RenderContext
    {
        public Canvas Layer { get; init; }
        public AxisDimensions X { get; init; }
        public AxisDimensions Y { get; init; }
        public Rect DataRect { get; init; }
        public Brush DataBackground { get; init; }

        public Point GetPixel(double x, double y) => new(X.GetPixel(x), Y.GetPixel(y));

        public void Add(UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            Layer.Children.Add(element);
        }

        public static Brush ToBrush(System.Drawing.Color color)
        {
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }
    }
}
