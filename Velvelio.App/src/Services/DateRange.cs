/*
 * A closed range of dates: both ends count as inside, and another range is included only when it
 * lies wholly within this one. So 1–31 January includes 31 January and also the range 10–31
 * January.
 */
using System;

#nullable enable

namespace Velvelio.App.Services
{
    public class DateRange : IRange<DateTime>
    {
        public DateRange(DateTime start, DateTime end)
        {
            this.Start = start;
            this.End = end;
        }

        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        public bool Includes(DateTime value)
        {
            return Start <= value && value <= End;
        }

        public bool Includes(IRange<DateTime> range)
        {
            return Start <= range.Start && range.End <= End;
        }
    }
}
