// Stand-in for HandyControl (not served by any registry here): a progress bar drawn as a ring.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HandyControl.Controls
{
    /// <summary>
    /// Draws the value as a clockwise arc from the top, over a ring in the Background brush, with the
    /// percentage in the middle when ShowText is set.
    /// </summary>
    public class CircleProgressBar : RangeBase
    {
        /// <summary>
        /// This stub fixes the ring width at 4, while HandyControl's CircleProgressBar exposes
        /// ArcThickness as a settable dependency property.
        /// </summary>
        private const double ArcThickness = 4;

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(
            nameof(ShowText),
            typeof(bool),
            typeof(CircleProgressBar),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            InvalidateVisual();
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            InvalidateVisual();
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (size <= ArcThickness) return;

            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double radius = (size - ArcThickness) / 2;

            if (Background != null)
                drawingContext.DrawEllipse(null, new Pen(Background, ArcThickness), center, radius, radius);

            double range = Maximum - Minimum;
            double fraction = range > 0 ? Math.Clamp((Value - Minimum) / range, 0, 1) : 0;
            var pen = new Pen(Foreground, ArcThickness);

            if (fraction >= 1)
            {
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
            }
            else if (fraction > 0)
            {
                double angle = fraction * 2 * Math.PI;
                var start = new Point(center.X, center.Y - radius);
                var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));

                var arc = new StreamGeometry();
                using (var context = arc.Open())
                {
                    context.BeginFigure(start, false, false);
                    context.ArcTo(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true, false);
                }
                drawingContext.DrawGeometry(null, pen, arc);
            }

            if (ShowText)
            {
                // The text here is always the whole percentage, rounded down, of the clamped
                // fraction. For example, a Value of 37.9 out of 0 to 100 shows "37%".
                var text = new FormattedText(
                    $"{(int)(fraction * 100)}%",
                    CultureInfo.CurrentUICulture,
                    FlowDirection,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                    FontSize,
                    Foreground,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
            }
        }
    }
}
