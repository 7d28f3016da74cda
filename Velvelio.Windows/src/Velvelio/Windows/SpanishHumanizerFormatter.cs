/*
 * Builds the Spanish phrases that Humanizer asks an IFormatter for. A relative date becomes "hace"
 * or "en" plus an amount, and a single day becomes "ayer" or "mañana". A time span is a count
 * followed by the unit's name. Name chooses the singular or plural noun, and IsFeminine chooses
 * "una" or "un" for an amount of one.
 */
using Humanizer.Localisation;
using Humanizer.Localisation.Formatters;

namespace Velvelio.Windows
{
    /// <summary>
    /// Spanish texts for Humanizer's dates and time spans. SqlKata.Execution 2.2.0 binds only to
    /// Humanizer 2.6, for which no Spanish resources are served, so they are registered here.
    /// </summary>
    public class SpanishHumanizerFormatter : IFormatter
    {
        public string DateHumanize_Now() => "ahora";

        public string DateHumanize_Never() => "nunca";

        public string DateHumanize(TimeUnit timeUnit, Tense timeUnitTense, int unit)
        {
            if (timeUnit == TimeUnit.Day && unit == 1)
                return timeUnitTense == Tense.Past ? "ayer" : "mañana";

            // For example, Hour with unit 1 in the past gives "hace una hora", and Month with 3 in
            // the future gives "en 3 meses".
            var amount = unit == 1 ? (IsFeminine(timeUnit) ? "una " : "un ") + Name(timeUnit, 1) : $"{unit} {Name(timeUnit, unit)}";
            return timeUnitTense == Tense.Past ? "hace " + amount : "en " + amount;
        }

        public string TimeSpanHumanize_Zero() => "nada";

        public string TimeSpanHumanize(TimeUnit timeUnit, int unit, bool toWords = false) => $"{unit} {Name(timeUnit, unit)}";

        private static bool IsFeminine(TimeUnit timeUnit) => timeUnit is TimeUnit.Hour or TimeUnit.Week;

        private static string Name(TimeUnit timeUnit, int unit)
        {
            var name = timeUnit switch
            {
                TimeUnit.Millisecond => "milisegundo",
                TimeUnit.Second => "segundo",
                TimeUnit.Minute => "minuto",
                TimeUnit.Hour => "hora",
                TimeUnit.Day => "día",
                TimeUnit.Week => "semana",
                TimeUnit.Month => "mes",
                _ => "año",
            };
            // Month takes "es" ("mes" becomes "meses"), and every other unit adds "s". Any count
            // but 1, zero included, is plural.
            return unit == 1 ? name : name + (timeUnit == TimeUnit.Month ? "es" : "s");
        }
    }
}
