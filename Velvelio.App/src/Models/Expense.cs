using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// An expense concept; the payments made for it accumulate in its account, which carries the
    /// same name, code and notes.
    /// </summary>
    [Model("Expenses")]
    public class Expense : Model<Expense>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public long AccountId { get; set; }

        [Column] public string? Code { get; set; }

        [Column] public string? Notes { get; set; }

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
        /// Creates the expense with its account. The name is trimmed, blank code and notes become
        /// null.
        /// </summary>
        public static Expense CreateNewModel(string name, string code, string notes)
        {
            return DB.Transaction(() =>
            {
                var account = Account.CreateAccount(AccountType.ExpensesAccount, name.Trim());

                var expense = new Expense { AccountId = account.Id };
                expense.UpdateModel(name, code, notes);

                return expense;
            });
        }

        /// <summary>
        /// Sets name, code and notes on the expense and its account.
        /// </summary>
        public void UpdateModel(string name, string code, string notes)
        {
            DB.Transaction(() =>
            {
                Name = name.Trim();
                Code = code.TrimToNull();
                Notes = notes.TrimToNull();
                Save();

                Account.Name = Name;
                Account.Code = Code;
                Account.Notes = Notes;
                Account.Save();
            });
        }
    }
}
