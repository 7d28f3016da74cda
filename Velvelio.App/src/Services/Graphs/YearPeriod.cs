using Humanizer;
using SqlKata;
using SqlKata.Execution;
using SqlKata.Extensions;
using System;
using System.Collections.Generic;

namespace Velvelio.App.Services.Graphs
{
    /// <summary>
    /// Builds calendar-year intervals relative to today with twelve monthly points, and adds SQL
    /// that buckets transactions by zero-based month, lined up with the fixed month abbreviations
    /// and with GetPointLabel.
    /// </summary>
    public class YearPeriod : Period
    {
        /// <summary>
        /// Returned unchanged for any intervals; index 0 is January, matching Position 0.
        /// </summary>
        static readonly string[] axisLabels =
        {
            "Ene", "Feb", "Mar", "Abr", "May", "Jun",
            "Jul", "Ago", "Sep", "Oct", "Nov", "Dic",
        };

        public override string Name { get => "Año"; }

        public override Interval GetInterval(int cycleIndex)
        {
            DateTime today = DateTime.Today;
            // Steps back to the first day of the current year, then shifts by cycleIndex years;
            // the end, one year later, is exclusive.
            DateTime startDate = today.AddDays(-today.DayOfYear + 1).AddYears(cycleIndex);
            DateTime endDate = startDate.AddYears(1);
            string caption = $"{startDate:yyyy}";

            return new Interval(startDate, endDate, 12, caption);
        }

        public override string[] GetAxisLabels(IList<Interval> intervals) => axisLabels;

        public override string GetPointLabel(Interval interval, int pointIndex)
        {
            DateTime pointDate = interval.StartDate;
            pointDate = pointDate.AddMonths(pointIndex);

            return pointDate.ToString("MMMM yyyy").Transform(To.SentenceCase);
        }

        /// <summary>
        /// Position is the month minus one: a March transaction gives 2, which indexes "Mar" and
        /// adds two months in GetPointLabel.
        /// </summary>
        public override void AddFilter(Query query) => query
            .ForSqlServer(q => q.SelectRaw("DATEPART(MONTH, Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("DATEPART(MONTH, Transactions.TransactionDate) - 1"))
            .ForMySql(q => q.SelectRaw("MONTH(Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("MONTH(Transactions.TransactionDate) - 1"))
            .ForSqlite(q => q.SelectRaw("strftime('%m', Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("strftime('%m', Transactions.TransactionDate) - 1"));
    }
}
