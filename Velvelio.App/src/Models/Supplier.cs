using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// An organism whose products are sold; its account holds what is owed to it until
    /// settlement.
    /// </summary>
    [Model("Suppliers")]
    public class Supplier : Model<Supplier>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public long AccountId { get; set; }

        [Column] public SettlementPeriod SettlementPeriod { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        public Account Account => GetRelated(AccountRelation);

        [Relation]
        public BelongsTo<Account> AccountRelation()
        {
            return BelongsTo<Account>("AccountId").WithTrashed();
        }

        /// <summary>
        /// Creates the supplier with its account; a non-zero desired balance is posted as an
        /// adjustment.
        /// </summary>
        public static Supplier CreateNewModel(string name, SettlementPeriod settlementPeriod, decimal desiredBalance)
        {
            return DB.Transaction(() =>
            {
                name = name.Trim();
                var account = Account.CreateAccount(AccountType.SupplierAccount, name);

                var supplier = new Supplier
                {
                    Name = name,
                    AccountId = account.Id,
                    SettlementPeriod = settlementPeriod,
                };
                supplier.Save();

                if (desiredBalance != 0)
                {
                    account.CreateAdjustment(desiredBalance);
                }

                return supplier;
            });
        }

        /// <summary>
        /// Renames the supplier and its account, and sets the settlement period.
        /// </summary>
        public void UpdateModel(string name, SettlementPeriod settlementPeriod)
        {
            DB.Transaction(() =>
            {
                Name = name.Trim();
                SettlementPeriod = settlementPeriod;
                Save();

                Account.Name = Name;
                Account.Save();
            });
        }

        /// <summary>
        /// Soft-deletes the supplier, its account and its products.
        /// </summary>
        public bool DeleteCascade()
        {
            return DB.Transaction(() =>
            {
                foreach (var product in Product.Where("SupplierId", Id).Get())
                {
                    product.Delete();
                }

                Account.Delete();

                return Delete();
            });
        }
    }
}
