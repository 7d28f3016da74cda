/*
 * Maps rows of UserAccountPermissions, each giving one user a permission level on one account, and
 * adds static checks that query the database directly. The checks follow the same rules as the
 * instance methods on User but work from ids instead of loaded models. An admin gets Default or
 * sees everything, a missing row means Default, Locked hides, and WriteOnly allows only the user's
 * own transactions.
 */
using Velvelio.Database.Eloquent;
using Velvelio.App.Services;
using System;
using System.Linq;

namespace Velvelio.App.Models
{
    [Model("UserAccountPermissions")]
    public class UserAccountPermissions : Model<UserAccountPermissions>
    {
        [Column]
        public long AccountId { get; set; }

        [Column]
        public long UserId { get; set; }

        [Column]
        public AccountPermissionLevel PermissionLevel { get; set; }

        [Column]
        public long CreatedByUserId { get; set; }

        [CreatedAt]
        public DateTime CreatedAt { get; set; }

        [Relation]
        public Database.Eloquent.Relations.HasOne<Account> AccountRelation()
        {
            return HasOne<Account>();
        }

        /// <summary>
        /// Makes one query to load the user and, unless the user is an admin, a second query for
        /// the permission row. Every call goes back to the database, so nothing is cached between
        /// calls.
        /// </summary>
        public static AccountPermissionLevel GetAccountPermission(long UserId, long AccountId)
        {
            var user = User.Select()
                .Where("Id", UserId)
                .Get().FirstOrDefault();

            // If the user is an admin, it has the same permission level as the Default one.
            if (user.Role == UserRole.Admin)
            {
                return AccountPermissionLevel.Default;
            }

            // Selects only the PermissionLevel column, because that is the only value read from
            // the result. If duplicate rows exist, the first one returned is used.
            var assignment = Select(nameof(PermissionLevel))
                .Where(nameof(UserId), UserId)
                .Where(nameof(AccountId), AccountId)
                .Get();

            var first = assignment.FirstOrDefault();

            if (first == null)
            {
                return AccountPermissionLevel.Default;
            }

            return first.PermissionLevel;
        }

        /// <summary>
        /// Used when displaying a list of transactions. Determines whether a movement
        /// must be hidden from display due to the user's account-level permissions.
        /// </summary>
        public static bool IsMovementHidden(long UserId, Movement movement)
        {
            var user = User.Select()
                .Where("Id", UserId)
                .Get().FirstOrDefault();

            // If the user is an admin, no movements are hidden
            if (user.Role == UserRole.Admin)
            {
                return false;
            }

            // Looks up the permission level with GetAccountPermission, which runs its own user
            // query again.
            var accountId = movement.AccountId;
            var permissionLevel = GetAccountPermission(UserId, accountId);

            // The transaction is fetched before the level is checked. So if the movement's
            // transaction is missing, this throws even when the level would not need the
            // transaction at all.
            var transaction = Transaction.Find(movement.TransactionId) ?? throw new Exception("Transaction not found");

            if (permissionLevel == AccountPermissionLevel.Locked)
                return true;

            // With WriteOnly, the movement is hidden unless the given user created its
            // transaction.
            if (permissionLevel == AccountPermissionLevel.WriteOnly && transaction.UserId != UserId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This parameterless constructor lets the model layer build instances when it reads rows.
        /// </summary>
        public UserAccountPermissions() { }

        /// <summary>
        /// Copies the user's current level for the account from the user's loaded permissions. An
        /// admin therefore gets Default here. CreatedByUserId and CreatedAt are not set by this
        /// constructor.
        /// </summary>
        public UserAccountPermissions(User user, Account account)
        {
            UserId = user.Id;
            AccountId = account.Id;
            PermissionLevel = user.GetPermissionLevel(account.Id);
        }
    }
}
