using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using Query = SqlKata.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A bank account of the business; the money is held in its ledger account.
    /// </summary>
    [Model("Banks")]
    public class Bank : Model<Bank>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string? Cbu { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public string? Notes { get; set; }

        [Column] public long AccountId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Filled only by <see cref="DepositsAmountScope"/>.
        /// </summary>
        [Column(Store = false)] public decimal DepositsAmount { get; set; }

        public Account Account => GetRelated(AccountRelation);

        [Relation]
        public BelongsTo<Account> AccountRelation()
        {
            return BelongsTo<Account>("AccountId").WithTrashed();
        }

        /// <summary>
        /// Selects as DepositsAmount the summed balance of the client deposit accounts of the
        /// deposits made to the bank (negative while money is available).
        /// </summary>
        public static void DepositsAmountScope(QueryScope q)
        {
            q.Select(new Query("Deposits as d")
                .Join("Accounts as a", "a.Id", "d.AccountId")
                .WhereColumns("d.BankId", "=", "Banks.Id")
                .SelectRaw("COALESCE(SUM(a.BalanceAmount), 0)"), nameof(DepositsAmount));
        }
    }
}
