// Stand-in for ScottPlot 4 (not served by any registry here): a plot axis, its limits and its tick labels.
using System;
using System.Collections.Generic;

namespace ScottPlot
{
    public class Axis
    {
        /// <summary>
        /// Days from 1 Jan 100 to 31 Dec 9999 in OLE Automation dates, the range DateTime.FromOADate takes.
        /// </summary>
        private const double MinOADate = -657435, MaxOADate = 2958465;

        private bool isDateTime;
        private string labelFormat;
        private double[] manualTickPositions;
        private string[] manualTickLabels;

        internal Axis(bool isVertical)
        {
            Dims = new AxisDimensions(isVertical);
        }

        public AxisDimensions Dims { get; }

        /// <summary>
        /// Shows the values (OLE Automation dates) as dates.
        /// </summary>
        public void DateTimeFormat(bool enable)
        {
            isDateTime = enable;
        }

        /// <summary>
        /// Sets the format string of the tick labels: a number format, or a date format when
        /// dateTimeFormat is set.
        /// </summary>
        public void TickLabelFormat(string format, bool dateTimeFormat)
        {
            labelFormat = format;
            isDateTime = dateTimeFormat;
        }

        /// <summary>
        /// Puts fixed labels at the given positions instead of the computed ticks.
        /// </summary>
        internal void SetManualTicks(double[] positions, string[] labels)
        {
            manualTickPositions = positions;
            manualTickLabels = labels;
        }

        /// <summary>
        /// The ticks inside the axis limits, about one per pxPerTick pixels, on steps of 1, 2 or 5
        /// times a power of ten.
        /// </summary>
        internal List<(double Position, string Label)> GetTicks(double pxPerTick)
        {
            var ticks = new List<(double, string)>();

            if (manualTickPositions != null)
            {
                for (int i = 0; i < manualTickPositions.Length; i++)
                {
                    if (manualTickPositions[i] >= Dims.Min && manualTickPositions[i] <= Dims.Max)
                        ticks.Add((manualTickPositions[i], manualTickLabels[i]));
                }
                return ticks;
            }

            double range = Dims.Max - Dims.Min;
            if (!(range > 0) || double.IsInfinity(range))
                return ticks;

            double rawStep = range / Math.Max(1, Math.Floor(Dims.DataSizePx / pxPerTick));
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
            double normalized = rawStep / magnitude;
            double step = (normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10) * magnitude;

            double first = Math.Ceiling(Dims.Min / step) * step;
            for (int i = 0; first + i * step <= Dims.Max; i++)
            {
                double position = Math.Round(first + i * step, 10);
                if (isDateTime && (position < MinOADate || position > MaxOADate))
                    continue;

                string label = isDateTime
                    ? DateTime.FromOADate(position).ToString(labelFormat ?? (step < 1 ? "g" : "d"))
                    : position.ToString(labelFormat ?? "G");
                ticks.Add((position, label));
            }

            return ticks;
        }
    }

    /// <summary>
    /// The axis limits in units and where the data area lies on screen, in pixels.
    /// </summary>
    public class AxisDimensions
    {
        private readonly bool isInverted;

        internal AxisDimensions(bool isInverted)
        {
            this.isInverted = isInverted;
        }

        internal double Min { get; set; } = -10;
        internal double Max { get; set; } = 10;
        internal double DataOffsetPx { get; set; }
        internal double DataSizePx { get; set; } = 1;

        public double PxPerUnit => DataSizePx / (Max - Min);

        internal double GetPixel(double unit) => isInverted
            ? DataOffsetPx + (Max - unit) * PxPerUnit
            : DataOffsetPx + (unit - Min) * PxPerUnit;

        internal double GetUnit(double pixel) => isInverted
            ? Max - (pixel - DataOffsetPx) / PxPerUnit
            : Min + (pixel - DataOffsetPx) / PxPerUnit;
    }
}
