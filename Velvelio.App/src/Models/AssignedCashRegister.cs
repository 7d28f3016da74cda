using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Services;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// The cash register a user works with on a workstation. No key column: the pair (UserId,
    /// WorkstationId) is unique, so rows are replaced through queries.
    /// </summary>
    [Model("AssignedCashRegisters")]
    public class AssignedCashRegister : Model<AssignedCashRegister>
    {
        [Column] public long UserId { get; set; }

        [Column] public long CashRegisterId { get; set; }

        [Column] public long WorkstationId { get; set; }

        [Column] public long CreatedByUserId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        public CashRegister? CashRegister => GetRelated(CashRegisterRelation);

        public User CreatedByUser => GetRelated(CreatedByUserRelation);

        [Relation]
        public BelongsTo<CashRegister> CashRegisterRelation()
        {
            return BelongsTo<CashRegister>("CashRegisterId");
        }

        [Relation]
        public BelongsTo<User> CreatedByUserRelation()
        {
            return BelongsTo<User>("CreatedByUserId").WithTrashed();
        }

        /// <summary>
        /// The current user's assignment on this workstation, or null.
        /// </summary>
        public static AssignedCashRegister? GetCurrent()
        {
            if (!Ioc.Default.GetRequiredService<WorkstationService>().TryGetWorkstation(out var workstation))
            {
                return null;
            }

            return Where("UserId", Auth.UserId())
                .Where("WorkstationId", workstation.Id)
                .FirstOrDefault();
        }
    }
}
