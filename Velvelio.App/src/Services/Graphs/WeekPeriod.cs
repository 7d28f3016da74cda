using SqlKata.Execution;
using SqlKata.Extensions;
using System;
using System.Collections.Generic;
using Humanizer;
using SqlKata;

namespace Velvelio.App.Services.Graphs
{
    /// <summary>
    /// Builds Sunday-to-Sunday week intervals relative to today, labels points and the weekday
    /// axis, and adds SQL that buckets transactions by weekday with Sunday as 0.
    /// </summary>
    public class WeekPeriod : Period
    {
        public override string Name { get => "Semana"; }

        public override Interval GetInterval(int cycleIndex)
        {
            DateTime today = DateTime.Today;
            // DayOfWeek is 0 for Sunday, so a Wednesday (3) steps back 3 days to Sunday;
            // cycleIndex then shifts by whole weeks.
            DateTime startDate = today.AddDays(-(int)today.DayOfWeek).AddDays(cycleIndex * 7);
            DateTime endDate = startDate.AddDays(7);

            // The end date is exclusive, so the caption's second date is the following Sunday.
            string caption = $"{startDate:dd/MM/yyyy} - {endDate:dd/MM/yyyy}";

            return new Interval(startDate, endDate, 7, caption);
        }
        public override string GetPointLabel(Interval interval, int pointIndex)
        {
            DateTime pointDate = interval.StartDate;
            pointDate = pointDate.AddDays(pointIndex);

            return pointDate.ToString("D").Transform(To.SentenceCase);
        }

        public override string[] GetAxisLabels(IList<Interval> intervals)
        {
            // A single interval shows weekday and date; with several intervals only weekday names
            // fit them all. At least one interval is required, because the labels start from
            // intervals[0].
            string format = intervals.Count == 1 ? "dddd dd/MM" : "dddd";

            string[] labels = new string[7];

            DateTime day = intervals[0].StartDate;
            for (int i = 0; i < 7; i++)
            {
                labels[i] = day.ToString(format).Transform(To.SentenceCase);

                day = day.AddDays(1);
            }

            return labels;
        }

        /// <summary>
        /// Maps every dialect to Sunday 0 through Saturday 6. MySQL's WEEKDAY counts Monday as 0,
        /// so Sunday's 6 becomes (6+1)%7 = 0. SQLite's %w already starts at Sunday. SQL Server's
        /// WEEKDAY follows the session's first day of week.
        /// </summary>
        public override void AddFilter(Query query) => query
            .ForSqlServer(q => q.SelectRaw("DATEPART(WEEKDAY, Transactions.TransactionDate) - 1 as Position")
                .GroupByRaw("DATEPART(WEEKDAY, Transactions.TransactionDate) - 1"))
            .ForMySql(q => q.SelectRaw("(WEEKDAY(Transactions.TransactionDate) + 1) % 7 as Position")
                .GroupByRaw("(WEEKDAY(Transactions.TransactionDate) + 1) % 7"))
            .ForSqlite(q => q.SelectRaw("strftime('%w', Transactions.TransactionDate) as Position")
                .GroupByRaw("strftime('%w', Transactions.TransactionDate)"));
    }
}
