/*
 * Maps a payment row of a sale. Each payment books exactly one movement. The nullable
 * PaymentMethodId and DepositId hold whichever link applies to its Type. The debt is the only link
 * with no column on this row: it is found through the movement instead.
 */
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// One payment of a sale, linked to the movement that books it. A payment with a new debt has
    /// no debt column: the debt shares the payment's movement.
    /// </summary>
    [Model("SalePayments")]
    public class SalePayment : Model<SalePayment>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public long SaleId { get; set; }

        [Column] public long MovementId { get; set; }

        [Column] public long? PaymentMethodId { get; set; }

        [Column] public long? DepositId { get; set; }

        [Column] public decimal Amount { get; set; }

        [Column] public SalePaymentType Type { get; set; }

        public Sale Sale => GetRelated(SaleRelation);

        public Movement Movement => GetRelated(MovementRelation);

        public PaymentMethod? PaymentMethod => GetRelated(PaymentMethodRelation);

        public Deposit? Deposit => GetRelated(DepositRelation);

        public Debt? Debt => GetRelated(DebtRelation);

        [Relation]
        public BelongsTo<Sale> SaleRelation()
        {
            return BelongsTo<Sale>("SaleId");
        }

        [Relation]
        public BelongsTo<Movement> MovementRelation()
        {
            return BelongsTo<Movement>("MovementId");
        }

        [Relation]
        public BelongsTo<PaymentMethod> PaymentMethodRelation()
        {
            // WithTrashed, so a payment made with a method that was later soft-deleted still
            // resolves it.
            return BelongsTo<PaymentMethod>("PaymentMethodId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Deposit> DepositRelation()
        {
            return BelongsTo<Deposit>("DepositId");
        }

        /// <summary>
        /// Keyed by MovementId on both sides: this returns the debt row whose MovementId equals
        /// this payment's MovementId, or null when no debt shares that movement.
        /// </summary>
        [Relation]
        public HasOne<Debt> DebtRelation()
        {
            return HasOne<Debt>("MovementId", "MovementId");
        }
    }
}
