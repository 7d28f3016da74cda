using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using Query = SqlKata.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// One line of a transaction: a signed amount on one account. Numbered from 1 within its
    /// transaction.
    /// </summary>
    [Model("Movements")]
    public class Movement : Model<Movement>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public byte MovementNumber { get; set; }

        [Column] public long TransactionId { get; set; }

        [Column] public long AccountId { get; set; }

        [Column] public decimal Amount { get; set; }

        /// <summary>
        /// Filled only by <see cref="AccountBalanceScope"/>: the account balance before this
        /// movement.
        /// </summary>
        [Column(Store = false)] public decimal InitialBalanceAmount { get; set; }

        /// <summary>
        /// Filled only by <see cref="AccountBalanceScope"/>: the account balance after this
        /// movement.
        /// </summary>
        [Column(Store = false)] public decimal FinalBalanceAmount { get; set; }

        /// <summary>
        /// For example "#42/2" for the second movement of transaction 42.
        /// </summary>
        public string DisplayId => $"#{TransactionId}/{MovementNumber}";

        public Transaction? Transaction => GetRelated(TransactionRelation);

        public Account Account => GetRelated(AccountRelation);

        [Relation]
        public BelongsTo<Transaction> TransactionRelation()
        {
            return BelongsTo<Transaction>("TransactionId");
        }

        [Relation]
        public BelongsTo<Account> AccountRelation()
        {
            return BelongsTo<Account>("AccountId").WithTrashed();
        }

        /// <summary>
        /// Selects the running balance of the movement's account before and after each movement.
        /// Movements are ordered by transaction date, then by id.
        /// </summary>
        public static void AccountBalanceScope(QueryScope q)
        {
            q.Select(BalanceUpTo("<"), nameof(InitialBalanceAmount));
            q.Select(BalanceUpTo("<="), nameof(FinalBalanceAmount));
        }

        private static Query BalanceUpTo(string idOperator)
        {
            var date = new Query("Transactions as t1")
                .Select("t1.TransactionDate")
                .WhereColumns("t1.Id", "=", "Movements.TransactionId");

            return new Query("Movements as m2")
                .Join("Transactions as t2", "t2.Id", "m2.TransactionId")
                .WhereColumns("m2.AccountId", "=", "Movements.AccountId")
                .Where(x => x
                    .Where("t2.TransactionDate", "<", date)
                    .OrWhere(y => y
                        .Where("t2.TransactionDate", "=", date)
                        .WhereColumns("m2.Id", idOperator, "Movements.Id")))
                .SelectRaw("COALESCE(SUM(m2.Amount), 0)");
        }
    }
}
