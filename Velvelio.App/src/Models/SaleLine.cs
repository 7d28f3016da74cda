/*
 * Maps a sale line and its four links. ProductId and DebtId are both nullable because a line is
 * either a product or a debt payment. MovementId is always set and ties the line to the ledger.
 */
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// One line of a sale: a product or a debt payment, linked to the movement that books it.
    /// </summary>
    [Model("SaleLines")]
    public class SaleLine : Model<SaleLine>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public long SaleId { get; set; }

        [Column] public long? ProductId { get; set; }

        [Column] public long? DebtId { get; set; }

        [Column] public long MovementId { get; set; }

        [Column] public decimal Price { get; set; }

        [Column] public SaleLineType Type { get; set; }

        public Sale Sale => GetRelated(SaleRelation);

        public Product? Product => GetRelated(ProductRelation);

        public Debt? Debt => GetRelated(DebtRelation);

        public Movement Movement => GetRelated(MovementRelation);

        [Relation]
        public BelongsTo<Sale> SaleRelation()
        {
            return BelongsTo<Sale>("SaleId");
        }

        [Relation]
        public BelongsTo<Product> ProductRelation()
        {
            // WithTrashed, so a line still shows its product after that product is soft-deleted.
            return BelongsTo<Product>("ProductId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Debt> DebtRelation()
        {
            // Follows DebtId stored on the line. SalePayment works differently: it has no debt
            // column and finds a new debt through the movement both rows share.
            return BelongsTo<Debt>("DebtId");
        }

        [Relation]
        public BelongsTo<Movement> MovementRelation()
        {
            return BelongsTo<Movement>("MovementId");
        }
    }
}
