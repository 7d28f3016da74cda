/*
 * Preset date-range choices for filters; Custom is the first member and therefore the enum's
 * default value.
 */
namespace Velvelio.App.ViewModels.Controls.Filters
{
    public enum DateRange
    {
        Custom,
        Today,
        Yesterday,
        Last7Days,
        LastWeek,
        LastFortnight,
        Last30Days,
        ThisMonth,
        LastMonth,
        ThisYear,
        LastYear
    }
}
