/*
 * Maps a row of Workstations to an object, finds a workstation by its device id, and exposes the
 * cash register assignments that point at it.
 */
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    [Model("Workstations")]
    public class Workstation : Model<Workstation>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public string HostName { get; set; } = string.Empty;

        [Column] public string DeviceId { get; set; } = string.Empty;

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Returns null when no row has this device id. Nothing in the schema makes DeviceId
        /// unique, so if several rows match, the first one the query returns is used.
        /// </summary>
        public static Workstation? FindDeviceId(string deviceId)
        {
            return Workstation.Where(nameof(DeviceId), deviceId).FirstOrDefault();
        }

        /// <summary>
        /// Loads the assignments through AssignedCashRegistersRelation. Each one pairs a user with
        /// a cash register on this workstation.
        /// </summary>
        public IList<AssignedCashRegister> AssignedCashRegisters => GetManyRelated(AssignedCashRegistersRelation);

        [Relation]
        public HasMany<AssignedCashRegister> AssignedCashRegistersRelation()
        {
            return HasMany<AssignedCashRegister>();
        }
    }
}
