using System.Collections.Generic;
using SqlKata;

namespace Velvelio.App.Services.Graphs
{
    /// <summary>
    /// A chart time span: builds intervals, axis and point labels, and the SQL that buckets
    /// transactions into zero-based positions.
    /// </summary>
    public abstract class Period
    {
        /// <summary>
        /// Gets a new Interval according to the cycleIndex.
        /// </summary>
        public abstract Interval GetInterval(int cycleIndex);

        /// <summary>
        /// Gets a string array corresponding to the given intervals.
        /// </summary>
        public abstract string[] GetAxisLabels(IList<Interval> intervals);

        /// <summary>
        /// Gets a string value corresponding to the point.
        /// </summary>
        public abstract string GetPointLabel(Interval interval, int pointIndex);

        /// <summary>
        /// Gets the period name.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Adds specifications for the period with the given query.
        /// </summary>
        public abstract void AddFilter(Query query);
    }
}
