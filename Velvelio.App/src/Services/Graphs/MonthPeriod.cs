/*
 * Builds calendar-month graph intervals relative to today, labels their daily points and the axis,
 * and adds SQL that buckets transactions by day of month. Each row's Position is the zero-based
 * day, which is the same pointIndex that GetPointLabel turns back into a date.
 */
using Humanizer;
using SqlKata;
using SqlKata.Execution;
using SqlKata.Extensions;
using System;
using System.Collections.Generic;

namespace Velvelio.App.Services.Graphs
{
    public class MonthPeriod : Period
    {
        public override string Name { get => "Mes"; }

        public override Interval GetInterval(int cycleIndex)
        {
            DateTime today = DateTime.Today;
            // Moves to day 1 of the current month (day 17 minus 16 days, for example), then shifts
            // by cycleIndex months: 0 is this month and -1 the previous one.
            DateTime startDate = today.AddDays(-today.Day + 1).AddMonths(cycleIndex);
            DateTime endDate = startDate.AddMonths(1);
            // The end is exclusive, so this is the month's day count, from 28 to 31.
            int pointsCount = (endDate - startDate).Days;
            string caption = string.Format("{0:MMMM yyyy}", startDate).Transform(To.SentenceCase);

            return new Interval(startDate, endDate, pointsCount, caption);
        }

        public override string GetPointLabel(Interval interval, int pointIndex)
        {
            DateTime pointDate = interval.StartDate;
            pointDate = pointDate.AddDays(pointIndex);

            return pointDate.ToString("D").Transform(To.SentenceCase);
        }

        public override string[] GetAxisLabels(IList<Interval> intervals)
        {
            int maxPointsCount = 0;
            foreach (Interval interval in intervals)
            {
                int pointsCount = (interval.EndDate - interval.StartDate).Days;
                if (pointsCount > maxPointsCount)
                {
                    maxPointsCount = pointsCount;
                }
            }

            // Numbers the days 1..N for the longest interval, so a 30-day month compared with a
            // 31-day month yields 31 labels; an empty list gives an empty array.
            string[] labels = new string[maxPointsCount];
            for (int i = 0; i < maxPointsCount; i++)
            {
                labels[i] = (i + 1).ToString();
            }

            return labels;
        }

        /// <summary>
        /// In each dialect Position is the day of month minus one; SQLite's strftime returns text,
        /// which the subtraction makes numeric.
        /// </summary>
        public override void AddFilter(Query query) => query
            .ForSqlServer(q => q.SelectRaw("DATEPART(DAY, Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("DATEPART(DAY, Transactions.TransactionDate) - 1"))
            .ForMySql(q => q.SelectRaw("DAY(Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("DAY(Transactions.TransactionDate) - 1"))
            .ForSqlite(q => q.SelectRaw("strftime('%d', Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("strftime('%d', Transactions.TransactionDate) - 1"));
    }
}
