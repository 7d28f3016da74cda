using System;

namespace Velvelio.App.Services.Graphs
{
    /// <summary>
    /// A span of time split into NumberOfPoints points, with a caption for display.
    /// </summary>
    public class Interval
    {
        public Interval(DateTime startDate, DateTime endDate, int numberOfPoints, string label)
        {
            StartDate = startDate;
            EndDate = endDate;
            NumberOfPoints = numberOfPoints;
            Label = label;
        }

        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        public int NumberOfPoints { get; }
        public string Label { get; }
    }
}
