// Stand-in for ScottPlot 4 (not served by any registry here): a bar series.
using System;
using System.Drawing;
using System.Windows.Shapes;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// Bar i is centred on Positions[i] + PositionOffset and rises Values[i] from
    /// ValueBase + ValueOffsets[i].
    /// </summary>
    public class BarPlot : IPlottable, IRenderable
    {
        internal BarPlot(double[] positions, double[] values)
        {
            Positions = positions;
            Values = values;
            ValueOffsets = new double[values.Length];
        }

        public double[] Values { get; set; }
        public double[] Positions { get; set; }
        public double[] ValueOffsets { get; set; }

        /// <summary>
        /// Error bar half-heights, drawn when above zero; null for none.
        /// </summary>
        internal double[] ValueErrors { get; set; }
        public double ValueBase { get; set; }
        public double BarWidth { get; set; } = 0.8;
        public double PositionOffset { get; set; }

        /// <summary>
        /// Same as FillColor.
        /// </summary>
        public Color Color
        {
            get => FillColor;
            set => FillColor = value;
        }

        public Color FillColor { get; set; }
        public Color BorderColor { get; set; } = Color.Black;
        public float BorderLineWidth { get; set; } = 1;
        public bool IsVisible { get; set; } = true;

        (double XMin, double XMax, double YMin, double YMax)? IRenderable.GetLimits()
        {
            if (Values.Length == 0) return null;

            double xMin = double.PositiveInfinity, xMax = double.NegativeInfinity;
            double yMin = double.PositiveInfinity, yMax = double.NegativeInfinity;
            for (int i = 0; i < Values.Length; i++)
            {
                double center = Positions[i] + PositionOffset;
                double bottom = ValueBase + ValueOffsets[i];
                double error = ValueErrors?[i] ?? 0;
                xMin = Math.Min(xMin, center - BarWidth / 2);
                xMax = Math.Max(xMax, center + BarWidth / 2);
                yMin = Math.Min(yMin, Math.Min(bottom, bottom + Values[i] - error));
                yMax = Math.Max(yMax, Math.Max(bottom, bottom + Values[i] + error));
            }
            return (xMin, xMax, yMin, yMax);
        }

        void IRenderable.Render(RenderContext context)
        {
            var fill = RenderContext.ToBrush(FillColor);
            var border = RenderContext.ToBrush(BorderColor);

            for (int i = 0; i < Values.Length; i++)
            {
                double center = Positions[i] + PositionOffset;
                double bottom = ValueBase + ValueOffsets[i];
                var corner1 = context.GetPixel(center - BarWidth / 2, bottom);
                var corner2 = context.GetPixel(center + BarWidth / 2, bottom + Values[i]);

                var bar = new System.Windows.Shapes.Rectangle
                {
                    Width = Math.Abs(corner2.X - corner1.X),
                    Height = Math.Abs(corner2.Y - corner1.Y),
                    Fill = fill,
                };
                if (BorderLineWidth > 0)
                {
                    bar.Stroke = border;
                    bar.StrokeThickness = BorderLineWidth;
                }
                context.Add(bar, Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y));

                double error = ValueErrors?[i] ?? 0;
                // Here the error bar is a bare one-pixel line in the border colour; ScottPlot
                // draws it with caps, in its own error colour and width.
                if (error > 0)
                {
                    var top = context.GetPixel(center, bottom + Values[i] + error);
                    var low = context.GetPixel(center, bottom + Values[i] - error);
                    context.Layer.Children.Add(new Line { X1 = top.X, Y1 = top.Y, X2 = low.X, Y2 = low.Y, Stroke = border, StrokeThickness = 1 });
                }
            }
        }
    }
}
