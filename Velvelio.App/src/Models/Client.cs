using Velvelio.Database.Eloquent;
using Query = SqlKata.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A regular client. Debts and deposits of walk-in clients carry only a name and no client.
    /// </summary>
    [Model("Clients")]
    public class Client : Model<Client>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public string? Cuit { get; set; }

        [Column] public string? TaxRegime { get; set; }

        [Column] public string? Address { get; set; }

        [Column] public string? ZipCode { get; set; }

        [Column] public string? City { get; set; }

        [Column] public string? State { get; set; }

        [Column] public string? Phone { get; set; }

        [Column] public string? Fax { get; set; }

        [Column] public string? Mobile { get; set; }

        [Column] public string? Email { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Filled only by <see cref="DebtsAmountScope"/>.
        /// </summary>
        [Column(Store = false)] public decimal DebtsAmount { get; set; }

        /// <summary>
        /// Filled only by <see cref="DepositsAmountScope"/>.
        /// </summary>
        [Column(Store = false)] public decimal DepositsAmount { get; set; }

        /// <summary>
        /// Selects as DebtsAmount the summed balance of the client's debt accounts.
        /// </summary>
        public static void DebtsAmountScope(QueryScope q)
        {
            q.Select(SumOfAccountsBalance("Debts"), nameof(DebtsAmount));
        }

        /// <summary>
        /// Selects as DepositsAmount the summed balance of the client's deposit accounts.
        /// </summary>
        public static void DepositsAmountScope(QueryScope q)
        {
            q.Select(SumOfAccountsBalance("Deposits"), nameof(DepositsAmount));
        }

        private static Query SumOfAccountsBalance(string table)
        {
            return new Query(table + " as d")
                .Join("Accounts as a", "a.Id", "d.AccountId")
                .WhereColumns("d.ClientId", "=", "Clients.Id")
                .SelectRaw("COALESCE(SUM(a.BalanceAmount), 0)");
        }
    }
}
