using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// Something sold on behalf of a supplier. A null Stock means the stock is not tracked.
    /// </summary>
    [Model("Products")]
    public class Product : Model<Product>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public int? Stock { get; set; }

        [Column] public long SupplierId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        public Supplier Supplier => GetRelated(SupplierRelation);

        [Relation]
        public BelongsTo<Supplier> SupplierRelation()
        {
            return BelongsTo<Supplier>("SupplierId").WithTrashed();
        }

        /// <summary>
        /// Adds delta (negative to take away) to the stored stock and saves; nothing happens when
        /// the stock is not tracked.
        /// </summary>
        public void IncrementStock(int delta)
        {
            Refresh();

            if (Stock is null)
            {
                return;
            }

            Stock += delta;
            Save();
        }
    }
}
