/*
 * Describes the user roles as a fixed list of value, label and description entries. Lookups and
 * the implicit conversion from UserRole search that list, and equality and hashing depend on the
 * role value alone.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Entities
{
    public class RoleViewModel : IEquatable<RoleViewModel>
    {
        public UserRole Value { get; }
        public string Label { get; }
        public string Description { get; }

        public RoleViewModel(UserRole value, string label, string description)
        {
            Value = value;
            Label = label;
            Description = description;
        }

        /// <summary>
        /// Returns the label, so controls that display items through ToString show it.
        /// </summary>
        public override string ToString() => Label;

        /// <summary>
        /// Two instances with the same role value are equal even if their labels or descriptions
        /// differ.
        /// </summary>
        public bool Equals(RoleViewModel other) => other.Value == this.Value;
        public override bool Equals(object obj)
        {
            if (obj is RoleViewModel rvm) return Equals(rvm);
            return base.Equals(obj);
        }
        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Uses First, so a role missing from All throws InvalidOperationException; the conversion
        /// from UserRole below goes through here and fails the same way.
        /// </summary>
        public static RoleViewModel Find(UserRole role)
            => All.First(r => r.Value == role);

        public static implicit operator UserRole(RoleViewModel vm) => vm.Value;
        public static implicit operator RoleViewModel(UserRole role) => Find(role);

        /// <summary>
        /// Static list of the four roles, built once; Find returns these shared instances rather
        /// than new ones.
        /// </summary>
        public static IReadOnlyList<RoleViewModel> All { get; } = new List<RoleViewModel>()
        {
            new RoleViewModel(
                UserRole.Auditor,
                "Auditor",
                "Permisos para ver las transacciones realizadas en el sistema."),
            new RoleViewModel(
                UserRole.Cashier,
                "Cajero",
                "Todos los permisos de Auditor + permiso para ver crear y " +
                    "administrar trámites y transaciones. Puede cerrar la caja que " +
                    "tiene asignada."),
            new RoleViewModel(
                UserRole.Supervisor,
                "Supervisor",
                "Todos los permisos de Cajero + permiso para ver y cerrar TODAS "
                    + "las cajas."),
            new RoleViewModel(
                UserRole.Admin,
                "Administrador",
                "Todos los permisos de Supervisor + permiso para crear y "
                    + "administrar la configuración global del sistema."),
        };
    }
}
