/*
 * Pairs each SettlementPeriod value with a Spanish label and description, keeping one fixed
 * instance per value in All. Equality and hashing depend only on Value. The implicit conversions
 * let the enum and the view model stand in for each other, and Find maps a value back to its
 * shared instance.
 */
using Velvelio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Entities
{
    public class SettlementPeriodViewModel : IEquatable<SettlementPeriodViewModel>
    {
        public static IReadOnlyList<SettlementPeriodViewModel> All { get; } = new[]
        {
            new SettlementPeriodViewModel(SettlementPeriod.Undefined,   "Sin definir", ""),
            new SettlementPeriodViewModel(SettlementPeriod.Fortnightly, "Quincenal",   "Del día 1 al 15 y del 16 a fin de mes. Se liquida siempre la quincena anterior a la actual."),
            new SettlementPeriodViewModel(SettlementPeriod.Weekly,      "Semanal",     "De lunes a domingo. Se liquida siempre la semana anterior a la actual."),
            new SettlementPeriodViewModel(SettlementPeriod.Monthly,     "Mensual",     "Del día 1 al fin de mes. Se liquida siempre el mes anterior al actual.")
        };

        public SettlementPeriod Value { get; }
        public string Label { get; }
        public string Description { get; }

        public SettlementPeriodViewModel(SettlementPeriod value, string label, string description)
        {
            this.Value = value;
            this.Label = label;
            this.Description = description;
        }
        /// <summary>
        /// Undefined prints as a dash instead of its label; every other value prints its label.
        /// </summary>
        public override string ToString() => Value switch { SettlementPeriod.Undefined => "—", _ => Label };
        public bool Equals(SettlementPeriodViewModel other) => other.Value == Value;
        /// <summary>
        /// Objects that are not SettlementPeriodViewModel fall back to object equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SettlementPeriodViewModel other)
            {
                return Equals(other);
            }

            return base.Equals(obj);
        }
        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// First throws InvalidOperationException when the value has no entry in All.
        /// </summary>
        public static SettlementPeriodViewModel Find(SettlementPeriod value)
            => All.First(r => r.Value == value);

        public static implicit operator SettlementPeriod(SettlementPeriodViewModel vm)
            => vm.Value;
        /// <summary>
        /// Goes through Find, so it returns the shared instance from All and throws on values
        /// missing from it.
        /// </summary>
        public static implicit operator SettlementPeriodViewModel(SettlementPeriod value)
            => Find(value);
    }
}
