/*
 * Supplies date-range presets and a single-choice popup filter built on them that narrows
 * transactions by TransactionDate. DateRangeViewModel's static constructor builds every preset
 * once and publishes them as static properties and two lists. DateRangeSimplePopupFilterViewModel
 * wraps each preset except Custom in a popup item. It applies the selected preset's StartDate and
 * EndDate either as two SQL where clauses or as an in-memory test, so the database query and Match
 * use the same inclusive range.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using SqlKata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Controls.Filters
{
    /// <summary>
    /// Single-selection date filter whose choices are only the fixed presets, with no custom dates;
    /// its clear command is disabled so the user cannot remove the selection.
    /// </summary>
    public class DateRangeSimplePopupFilterViewModel : PopupFilterViewModel<DateRangeViewModel>
    {
        /// <summary>
        /// The base constructor runs first and creates ClearFilterCommand, which the SelectedItem
        /// setter notifies, so the selection can only be set here afterwards. The Last30Days lookup
        /// uses reference equality, because the class defines no == operator. It finds the item
        /// because each item wraps the same static instance, and First throws if that preset is
        /// missing from the list.
        /// </summary>
        public DateRangeSimplePopupFilterViewModel()
            : base(IconChar.Calendar, "Fecha")
        {
            // Popular la lista de items
            this.Items = DateRangeViewModel.AllRangesWithoutCustom
                .Select(x => new PopupFilterItemViewModel<DateRangeViewModel>(x, IconChar.Calendar, x.Label))
                .ToList();
            // Seleccionar los últimos 30 días
            this.SelectedItem = Items.Where(i => i.Value == DateRangeViewModel.Last30Days).First();
            // El filtro no se puede quitar, siempre tiene que haber uno
            CanClearFilter = false;
        }

        /// <summary>
        /// Adds two chained conditions so only rows dated from StartDate through EndDate inclusive
        /// remain. Preset ends are the last tick of a day, so 'Hoy' covers 00:00 today through
        /// 23:59:59.9999999. With no selection the query is left unchanged.
        /// </summary>
        public void AddScope(Query query)
        {
            if (SelectedItem != null)
            {
                var dateRange = SelectedItem.Value;
                query
                    .Where("Transactions.TransactionDate", ">=", dateRange.StartDate)
                    .Where("Transactions.TransactionDate", "<=", dateRange.EndDate);
            }
        }

        /// <summary>
        /// Same range as the SqlKata overload, applied to a ModelQuery; the column is qualified
        /// with Transactions, so the query must expose that table under that name.
        /// </summary>
        public void AddScope<TModel>(ModelQuery<TModel> query)
            where TModel : IModel
        {
            if (SelectedItem != null)
            {
                var dateRange = SelectedItem.Value;
                query
                    .Where("Transactions.TransactionDate", ">=", dateRange.StartDate)
                    .Where("Transactions.TransactionDate", "<=", dateRange.EndDate);
            }
        }

        /// <summary>
        /// In-memory counterpart of AddScope with the same inclusive bounds; a null selection lets
        /// every transaction pass, like the unfiltered query.
        /// </summary>
        public bool Match(Transaction transaction)
        {
            if (SelectedItem != null)
            {
                return transaction.TransactionDate >= SelectedItem.Value.StartDate
                    && transaction.TransactionDate <= SelectedItem.Value.EndDate;
            }
            return true;
        }
    }

    /// <summary>
    /// One named date range; equality compares only Type, StartDate and EndDate, so instances that
    /// differ only in Label or Description are equal.
    /// </summary>
    public class DateRangeViewModel : System.IEquatable<DateRangeViewModel>
    {
        public string Label { get; set; } = "Personalizado...";
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Both stay null on Custom. For presets, EndDate is the tick before the following
        /// midnight, so it works as an inclusive upper bound.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateRange Type { get; set; }
        public bool IsCustomRange => Type == DateRange.Custom;

        public override string ToString()
        {
            return Label;
        }

        public bool Equals(DateRangeViewModel other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Type == other.Type
                && StartDate == other.StartDate
                && EndDate == other.EndDate;
        }

        public override bool Equals(object obj) => Equals(obj as DateRangeViewModel);

        public override int GetHashCode() => HashCode.Combine(Label, StartDate, EndDate, Type);


        public static DateRangeViewModel Today { get; private set; }
        public static DateRangeViewModel Yesterday { get; private set; }
        public static DateRangeViewModel Last7Days { get; private set; }
        public static DateRangeViewModel Last30Days { get; private set; }
        public static DateRangeViewModel ThisMonth { get; private set; }
        public static DateRangeViewModel LastWeek { get; private set; }
        public static DateRangeViewModel LastFortnight { get; private set; }
        public static DateRangeViewModel LastMonth { get; private set; }
        public static DateRangeViewModel ThisYear { get; private set; }
        public static DateRangeViewModel LastYear { get; private set; }
        public static DateRangeViewModel Custom { get; private set; }

        /// <summary>
        /// AllRanges ends with Custom; AllRangesWithoutCustom has the same order without it and
        /// feeds the simple filter's items.
        /// </summary>
        public static IEnumerable<DateRangeViewModel> AllRanges { get; private set; }
        public static IEnumerable<DateRangeViewModel> AllRangesWithoutCustom { get; private set; }

        /// <summary>
        /// Runs once, when the type is first used, so every preset is anchored to that day's
        /// DateTime.Today and keeps those bounds for as long as the program runs.
        /// </summary>
        static DateRangeViewModel()
        {
            // now is midnight today, and ranges that end today use now.AddDays(1).AddTicks(-1).
            // LastWeek counts days since Monday as (DayOfWeek + 6) % 7, where Sunday 0 becomes 6
            // and Monday 1 becomes 0. On a Wednesday that gives 2, so the range runs from the
            // Monday nine days back to the tick before this week's Monday. LastFortnight splits
            // months at the 16th. On 10 March it is 16 February through the end of February; on 20
            // March it is 1 to 15 March.
            var now = DateTime.Today;

            // Hoy
            Today = new DateRangeViewModel
            {
                Label = "Hoy",
                Description = "En el día de hoy",
                StartDate = now,
                EndDate = now.AddDays(1).AddTicks(-1),
                Type = DateRange.Today
            };

            // Ayer
            Yesterday = new DateRangeViewModel
            {
                Label = "Ayer",
                Description = "En el día de ayer",
                StartDate = now.AddDays(-1),
                EndDate = now.AddTicks(-1),
                Type = DateRange.Yesterday
            };

            // Últimos 7 días
            Last7Days = new DateRangeViewModel
            {
                Label = "Últimos 7 días",
                Description = "En los últimos 7 días",
                StartDate = now.AddDays(-7),
                EndDate = now.AddDays(1).AddTicks(-1),
                Type = DateRange.Last7Days
            };

            // Últimos 30 días
            Last30Days = new DateRangeViewModel
            {
                Label = "Últimos 30 días",
                Description = "En los últimos 30 días",
                StartDate = now.AddDays(-30),
                EndDate = now.AddDays(1).AddTicks(-1),
                Type = DateRange.Last30Days
            };

            // Este mes
            ThisMonth = new DateRangeViewModel
            {
                Label = "Este mes",
                Description = "En este mes",
                StartDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1),
                EndDate = now.AddDays(1).AddTicks(-1),
                Type = DateRange.ThisMonth
            };

            // Semana pasada
            LastWeek = new DateRangeViewModel
            {
                Label = "Semana pasada",
                Description = "En la semana pasada",
                StartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7) - 7),
                EndDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).AddTicks(-1),
                Type = DateRange.LastWeek
            };

            // Quincena pasada
            LastFortnight = new DateRangeViewModel
            {
                Label = "Quincena pasada",
                Description = "En la quincena pasada",
                StartDate = now.Day < 16 ? new DateTime(now.Year, now.Month, 16).AddMonths(-1) : new DateTime(now.Year, now.Month, 1),
                EndDate = now.Day < 16 ? new DateTime(now.Year, now.Month, 1).AddTicks(-1) : new DateTime(now.Year, now.Month, 16).AddTicks(-1),
                Type = DateRange.LastFortnight
            };

            // Mes pasado
            var lastMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // lastMonthDate is the first of the current month, so the range is the whole previous
            // month; on 5 January AddMonths gives 1 December of the prior year through its last
            // tick of 31 December.
            LastMonth = new DateRangeViewModel
            {
                Label = "Mes pasado",
                Description = "En el mes pasado",
                StartDate = lastMonthDate.AddMonths(-1),
                EndDate = lastMonthDate.AddTicks(-1),
                Type = DateRange.LastMonth
            };

            // Este año
            var thisYearDate = new DateTime(DateTime.Today.Year, 1, 1);
            // thisYearDate (1 January) starts ThisYear and, one year earlier, LastYear, which ends
            // on the tick before this 1 January.
            ThisYear = new DateRangeViewModel
            {
                Label = "Este año",
                Description = "En este año",
                StartDate = thisYearDate,
                EndDate = now.AddDays(1).AddTicks(-1),
                Type = DateRange.ThisYear
            };

            // Año pasado
            LastYear = new DateRangeViewModel
            {
                Label = "Año pasado",
                Description = "En el año pasado",
                StartDate = thisYearDate.AddYears(-1),
                EndDate = thisYearDate.AddTicks(-1),
                Type = DateRange.LastYear
            };

            // Personalizado
            Custom = new DateRangeViewModel
            {
                Label = "Personalizado...",
                Type = DateRange.Custom
            };

            // Obtener la lista de todos los rangos
            AllRanges = new List<DateRangeViewModel>()
            {
                Today,
                Yesterday,
                Last7Days,
                Last30Days,
                ThisMonth,
                LastWeek,
                LastFortnight,
                LastMonth,
                ThisYear,
                LastYear,
                Custom
            };

            // Obtener la lista de todos los rangos sin el personalizado
            AllRangesWithoutCustom = new List<DateRangeViewModel>()
            {
                Today,
                Yesterday,
                Last7Days,
                Last30Days,
                ThisMonth,
                LastWeek,
                LastFortnight,
                LastMonth,
                ThisYear,
                LastYear
            };
        }
    }
}
