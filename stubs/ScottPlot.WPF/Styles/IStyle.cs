// Stand-in for ScottPlot 4 (not served by any registry here): the colors of a plot style.
using System.Drawing;

namespace ScottPlot.Styles
{
    public interface IStyle
    {
        Color FigureBackgroundColor { get; }
        Color DataBackgroundColor { get; }
        Color FrameColor { get; }
        Color GridLineColor { get; }
        Color TickLabelColor { get; }
    }

    internal class PlotStyle : IStyle
    {
        public Color FigureBackgroundColor { get; init; }
        public Color DataBackgroundColor { get; init; }
        public Color FrameColor { get; init; }
        public Color GridLineColor { get; init; }
        public Color TickLabelColor { get; init; }
    }
}
