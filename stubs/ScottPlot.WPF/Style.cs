// Stand-in for ScottPlot 4 (not served by any registry here): the plot styles the program picks from.
using System.Drawing;
using ScottPlot.Styles;

namespace ScottPlot
{
    public static class Style
    {
        /// <summary>
        /// Dark gray style, for the dark theme.
        /// </summary>
        public static IStyle Gray1 { get; } = new PlotStyle
        {
            FigureBackgroundColor = ColorTranslator.FromHtml("#31363a"),
            DataBackgroundColor = ColorTranslator.FromHtml("#3a4149"),
            FrameColor = ColorTranslator.FromHtml("#757a80"),
            GridLineColor = ColorTranslator.FromHtml("#444b52"),
            TickLabelColor = ColorTranslator.FromHtml("#d3d3d3"),
        };

        /// <summary>
        /// White style with light gray lines, for the light theme.
        /// </summary>
        public static IStyle Light1 { get; } = new PlotStyle
        {
            FigureBackgroundColor = Color.White,
            DataBackgroundColor = Color.White,
            FrameColor = ColorTranslator.FromHtml("#757575"),
            GridLineColor = ColorTranslator.FromHtml("#e5e5e5"),
            TickLabelColor = ColorTranslator.FromHtml("#757575"),
        };
    }
}
