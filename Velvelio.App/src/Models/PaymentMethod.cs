using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A means of payment other than cash. Its account collects the payments until settlement and
    /// its fees account the fees charged; both carry the method's name.
    /// </summary>
    [Model("PaymentMethods")]
    public class PaymentMethod : Model<PaymentMethod>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public long AccountId { get; set; }

        [Column] public long FeesAccountId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        public Account Account => GetRelated(AccountRelation);

        public Account FeesAccount => GetRelated(FeesAccountRelation);

        [Relation]
        public BelongsTo<Account> AccountRelation()
        {
            return BelongsTo<Account>("AccountId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Account> FeesAccountRelation()
        {
            return BelongsTo<Account>("FeesAccountId").WithTrashed();
        }

        /// <summary>
        /// Creates the method with both accounts; a non-zero desired balance is posted as an
        /// adjustment of its account.
        /// </summary>
        public static PaymentMethod CreateNewModel(string name, decimal desiredBalance)
        {
            return DB.Transaction(() =>
            {
                name = name.Trim();
                var account = Account.CreateAccount(AccountType.PaymentMethodAccount, name);
                var feesAccount = Account.CreateAccount(AccountType.PaymentMethodFeesAccount, name);

                var paymentMethod = new PaymentMethod
                {
                    Name = name,
                    AccountId = account.Id,
                    FeesAccountId = feesAccount.Id,
                };
                paymentMethod.Save();

                if (desiredBalance != 0)
                {
                    account.CreateAdjustment(desiredBalance);
                }

                return paymentMethod;
            });
        }

        /// <summary>
        /// Renames the method and both of its accounts.
        /// </summary>
        public void UpdateModel(string name)
        {
            DB.Transaction(() =>
            {
                Name = name.Trim();
                Save();

                Account.Name = Name;
                Account.Save();

                FeesAccount.Name = Name;
                FeesAccount.Save();
            });
        }

        /// <summary>
        /// Soft-deletes the method and both of its accounts.
        /// </summary>
        public bool DeleteCascade()
        {
            return DB.Transaction(() =>
            {
                Account.Delete();
                FeesAccount.Delete();

                return Delete();
            });
        }
    }
}
