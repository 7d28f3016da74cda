using Velvelio.App.Builders;
using Velvelio.App.Services;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using Query = SqlKata.Query;
using SqlKata.Execution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// Ledger account. BalanceAmount is kept up to date by TransactionBuilder as movements are
    /// posted.
    /// </summary>
    [Model("Accounts")]
    public class Account : Model<Account>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public AccountType Type { get; set; }

        [Column] public decimal BalanceAmount { get; set; }

        [Column] public string? Code { get; set; }

        [Column] public string? Notes { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Filled only by <see cref="BalanceBetweenDatesScope"/>.
        /// </summary>
        [Column(Store = false)] public decimal BalanceBetweenDates { get; set; }

        /// <summary>
        /// Filled only by <see cref="LatestTransactionDateScope"/>.
        /// </summary>
        [Column(Store = false)] public DateTime? LatestTransactionDate { get; set; }

        public Debt? Debt => GetRelated(DebtRelation);

        public Deposit? Deposit => GetRelated(DepositRelation);

        [Relation]
        public HasOne<Debt> DebtRelation()
        {
            return HasOne<Debt>("AccountId");
        }

        [Relation]
        public HasOne<Deposit> DepositRelation()
        {
            return HasOne<Deposit>("AccountId");
        }

        /// <summary>
        /// Creates and saves a new account with a zero balance.
        /// </summary>
        public static Account CreateAccount(AccountType type, string name)
        {
            var account = new Account
            {
                Name = name,
                Type = type,
            };
            account.Save();

            return account;
        }

        public static Account GetAdjustmentsAccount()
        {
            return GetSystemAccount(AccountType.AdjustmentsAccount, "Ajustes de cuenta");
        }

        public static Account GetCashDifferencesAccount()
        {
            return GetSystemAccount(AccountType.CashDifferencesAccount, "Diferencias de caja");
        }

        public static Account GetIncomeAccount()
        {
            return GetSystemAccount(AccountType.IncomeAccount, "Ingresos");
        }

        /// <summary>
        /// The first account of the type; it is created when none exists yet.
        /// </summary>
        private static Account GetSystemAccount(AccountType type, string name)
        {
            return Where("Type", type).OrderBy("Id").FirstOrDefault() ?? CreateAccount(type, name);
        }

        /// <summary>
        /// Accounts whose level for the current user is above the threshold; none for admins.
        /// </summary>
        public static IList<Account> GetHiddenAccounts(AccountPermissionLevel threshold)
        {
            var user = Auth.User();

            if (user.IsAdmin)
            {
                return new List<Account>();
            }

            var ids = user.AccountPermissions
                .Where(p => p.PermissionLevel > threshold)
                .Select(p => p.AccountId)
                .ToList();

            if (ids.Count == 0)
            {
                return new List<Account>();
            }

            return NewQuery().WithTrashed().WhereIn("Id", ids).Get().ToList();
        }

        /// <summary>
        /// Selects as BalanceBetweenDates the sum of the account's movements whose transaction date
        /// falls within the inclusive bounds; a null bound leaves that side open.
        /// </summary>
        public static void BalanceBetweenDatesScope(QueryScope q, DateTime? from, DateTime? to)
        {
            q.Select(MovementsBetweenDates(from, to).SelectRaw("COALESCE(SUM(m.Amount), 0)"), nameof(BalanceBetweenDates));
        }

        /// <summary>
        /// Selects as LatestTransactionDate the latest transaction date of the account's movements
        /// within the inclusive bounds.
        /// </summary>
        public static void LatestTransactionDateScope(QueryScope q, DateTime? from, DateTime? to)
        {
            q.Select(MovementsBetweenDates(from, to).SelectRaw("MAX(t.TransactionDate)"), nameof(LatestTransactionDate));
        }

        private static Query MovementsBetweenDates(DateTime? from, DateTime? to)
        {
            return new Query("Movements as m")
                .Join("Transactions as t", "t.Id", "m.TransactionId")
                .WhereColumns("m.AccountId", "=", "Accounts.Id")
                .When(from != null, x => x.Where("t.TransactionDate", ">=", from))
                .When(to != null, x => x.Where("t.TransactionDate", "<=", to));
        }

        /// <summary>
        /// Reads the balance again from the database, deleted account or not.
        /// </summary>
        public decimal GetCurrentBalance()
        {
            return NewQuery().WithTrashed().Where("Id", Id).First().BalanceAmount;
        }

        public bool IsBalanceHidden()
        {
            return Auth.User().GetPermissionLevel(Id) != AccountPermissionLevel.Default;
        }

        /// <summary>
        /// Posts an account adjustment that brings the balance to the desired one. A payment method
        /// account is balanced against its fees account, any other against the adjustments account.
        /// Returns null when the balance already matches.
        /// </summary>
        public Transaction? CreateAdjustment(decimal desiredBalance)
        {
            var amount = desiredBalance - GetCurrentBalance();

            if (amount == 0)
            {
                return null;
            }

            var counterpart = Type == AccountType.PaymentMethodAccount
                ? PaymentMethod.Where("AccountId", Id).FirstOrDefault()?.FeesAccount
                : null;

            var builder = new TransactionBuilder
            {
                Type = TransactionType.AccountAdjustment,
                Description = "Ajuste de cuenta " + Name,
            };
            builder.AddMovement(counterpart ?? GetAdjustmentsAccount(), -amount);
            builder.AddMovement(this, amount);

            return builder.Create();
        }

        /// <summary>
        /// Sum of the balances (negative while available) and count of the client deposits that
        /// entered through this bank or cash account and still have money left.
        /// </summary>
        public (decimal Balance, int Count) GetUnusedDeposits()
        {
            var balances = DB.Connection().Query("Deposits")
                .Join("Accounts", "Accounts.Id", "Deposits.AccountId")
                .Where("Accounts.BalanceAmount", "<", 0)
                .Where(x => x
                    .WhereIn("Deposits.BankId", new Query("Banks").Select("Id").Where("AccountId", Id))
                    .OrWhereIn("Deposits.CashRegisterId", new Query("CashRegisters").Select("Id").Where("CashAccountId", Id)))
                .Select("Accounts.BalanceAmount")
                .Get<decimal>()
                .ToList();

            return (balances.Sum(), balances.Count);
        }
    }
}
