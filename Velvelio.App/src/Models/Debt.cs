using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A client debt, held as the positive balance of its own account. Created by DebtBuilder or by
    /// a sale paid with a new debt.
    /// </summary>
    [Model("Debts")]
    public class Debt : Model<Debt>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public long AccountId { get; set; }

        [Column] public long TransactionId { get; set; }

        /// <summary>
        /// The movement that opened the debt on its account.
        /// </summary>
        [Column] public long MovementId { get; set; }

        [Column] public decimal InitialAmount { get; set; }

        [Column] public long? ClientId { get; set; }

        /// <summary>
        /// The name typed for a walk-in client; null when ClientId is set.
        /// </summary>
        [Column] public string? ClientName { get; set; }

        [Column] public string? Reference { get; set; }

        [Column] public long? SaleId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Same as the movement's, for example "#42/2".
        /// </summary>
        public string DisplayId => Movement.DisplayId;

        /// <summary>
        /// The account balance; the debt is unpaid while it is above zero.
        /// </summary>
        public decimal UnpaidAmount => Account.BalanceAmount;

        public Account Account => GetRelated(AccountRelation);

        public Transaction Transaction => GetRelated(TransactionRelation);

        public Movement Movement => GetRelated(MovementRelation);

        public Client? Client => GetRelated(ClientRelation);

        [Relation]
        public BelongsTo<Account> AccountRelation()
        {
            return BelongsTo<Account>("AccountId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Transaction> TransactionRelation()
        {
            return BelongsTo<Transaction>("TransactionId");
        }

        [Relation]
        public BelongsTo<Movement> MovementRelation()
        {
            return BelongsTo<Movement>("MovementId");
        }

        [Relation]
        public BelongsTo<Client> ClientRelation()
        {
            return BelongsTo<Client>("ClientId").WithTrashed();
        }
    }
}
