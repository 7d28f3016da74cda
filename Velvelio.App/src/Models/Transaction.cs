using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A posted ledger entry; its movements sum to zero and Amount is the sum of the positive ones.
    /// Written through TransactionBuilder; a void is a second, reversing transaction.
    /// </summary>
    [Model("Transactions")]
    public class Transaction : Model<Transaction>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string? Description { get; set; }

        [Column] public string? Notes { get; set; }

        [Column] public long WorkstationId { get; set; }

        [Column] public long UserId { get; set; }

        /// <summary>
        /// The transaction that voids this one; null while it stands.
        /// </summary>
        [Column] public long? VoidedByTransactionId { get; set; }

        [Column] public TransactionType Type { get; set; }

        [Column] public decimal Amount { get; set; }

        [Column] public DateTime TransactionDate { get; set; } = DateTime.Now;

        [CreatedAt] public DateTime CreatedAt { get; set; }

        public IList<Movement> Movements => GetManyRelated(MovementsRelation);

        public User User => GetRelated(UserRelation);

        public Workstation Workstation => GetRelated(WorkstationRelation);

        public Transaction? VoidedByTransaction => GetRelated(VoidedByTransactionRelation);

        /// <summary>
        /// The transaction this one voids, when this is a cancellation.
        /// </summary>
        public Transaction? CancelsTransaction => GetRelated(CancelsTransactionRelation);

        public Sale? Sale => GetRelated(SaleRelation);

        public Deposit? Deposit => GetRelated(DepositRelation);

        public IList<Debt> Debts => GetManyRelated(DebtsRelation);

        /// <summary>
        /// Neither voided already nor itself a cancellation.
        /// </summary>
        public bool CanBeVoided => VoidedByTransactionId == null && CancelsTransaction == null;

        /// <summary>
        /// The movements read again, each with the account balance before and after it.
        /// </summary>
        public IList<Movement> MovementsWithBalance => MovementsRelation()
            .Select("Movements.*")
            .WithScope(Movement.AccountBalanceScope)
            .WithRelation(nameof(Movement.Account), nameof(Movement.Transaction))
            .OrderBy("Movements.MovementNumber")
            .Get()
            .ToList();

        [Relation]
        public HasMany<Movement> MovementsRelation()
        {
            return HasMany<Movement>("TransactionId");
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
        public BelongsTo<Transaction> VoidedByTransactionRelation()
        {
            return BelongsTo<Transaction>("VoidedByTransactionId");
        }

        [Relation]
        public HasOne<Transaction> CancelsTransactionRelation()
        {
            return HasOne<Transaction>("VoidedByTransactionId");
        }

        [Relation]
        public HasOne<Sale> SaleRelation()
        {
            return HasOne<Sale>("TransactionId");
        }

        [Relation]
        public HasOne<Deposit> DepositRelation()
        {
            return HasOne<Deposit>("TransactionId");
        }

        [Relation]
        public HasMany<Debt> DebtsRelation()
        {
            return HasMany<Debt>("TransactionId");
        }
    }
}
