/*
 * Log driver that writes one file per day. On each call it replaces the year, month and day
 * placeholders in Filename with the current local date.
 */
using System;

namespace Velvelio.App.Logging
{
    public class DailyLogDriver : LogDriver
    {
        public DailyLogDriver()
        {
            Filename = "log_{yyyy}_{mm}_{dd}.txt";
        }

        protected override string GetLogFileName()
        {
            DateTime now = DateTime.Now;

            return Filename
                .Replace("{yyyy}", now.ToString("yyyy"))
                .Replace("{mm}", now.ToString("MM"))
                .Replace("{dd}", now.ToString("dd"));
        }
    }
}
