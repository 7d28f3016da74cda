/*
 * Maps one row of the CashClosures table: the register, user and workstation involved, the period
 * bounds, three cash amounts and an optional difference transaction. Each reference is exposed as
 * a property that resolves its relation through GetRelated.
 */
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// The closing of a cash register period, (StartingDate, EndingDate]. Written through
    /// CashClosureBuilder; the movements it covers are kept in the CashClosureMovement table.
    /// </summary>
    [Model("CashClosures")]
    public class CashClosure : Model<CashClosure>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public long CashRegisterId { get; set; }

        [Column] public long UserId { get; set; }

        [Column] public long WorkstationId { get; set; }

        /// <summary>
        /// Null when the counted cash matched and no difference was booked.
        /// </summary>
        [Column] public long? DifferenceTransactionId { get; set; }

        [Column] public DateTime StartingDate { get; set; }

        [Column] public DateTime EndingDate { get; set; }

        [Column] public decimal StartingCashAmount { get; set; }

        [Column] public decimal EndingCashAmount { get; set; }

        [Column] public decimal NextOpeningCashAmount { get; set; }

        [Column] public string? Notes { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        /// <summary>
        /// The Id prefixed with a hash, so Id 17 shows as "#17". An unsaved closure still has Id 0
        /// and shows "#0".
        /// </summary>
        public string DisplayId => "#" + Id;

        public CashRegister CashRegister => GetRelated(CashRegisterRelation);

        public User User => GetRelated(UserRelation);

        public Workstation Workstation => GetRelated(WorkstationRelation);

        public Transaction? DifferenceTransaction => GetRelated(DifferenceTransactionRelation);

        /// <summary>
        /// Register, user and workstation are loaded WithTrashed, so a closure still shows them
        /// after they are soft-deleted. The difference transaction relation below has no such call.
        /// </summary>
        [Relation]
        public BelongsTo<CashRegister> CashRegisterRelation()
        {
            return BelongsTo<CashRegister>("CashRegisterId").WithTrashed();
        }

        [Relation]
        public BelongsTo<User> UserRelation()
        {
            return BelongsTo<User>("UserId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Workstation> WorkstationRelation()
        {
            return BelongsTo<Workstation>("WorkstationId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Transaction> DifferenceTransactionRelation()
        {
            return BelongsTo<Transaction>("DifferenceTransactionId");
        }
    }
}
