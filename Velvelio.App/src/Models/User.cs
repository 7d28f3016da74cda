/*
 * Maps a row of Users to an object and decides what the user may see from the permission rows
 * loaded for each account. GetPermissionLevel is the single lookup, and CanSeeMovement and
 * CanAccessTransaction both build on it. An admin skips every check. For any other user, Locked
 * hides an account completely, and WriteOnly allows access only to transactions that the user
 * created. An account with no permission row falls back to the Default level.
 */
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    [Model("Users")]
    public class User : Model<User>, IAuthorizable, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public string Password { get; set; } = string.Empty;

        [Column] public UserRole Role { get; set; }

        [Column] public DateTime? LastLoginAt { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Both lists are loaded through the relation methods below, and GetPermissionLevel reads
        /// AccountPermissions every time it is called.
        /// </summary>
        public IList<AssignedCashRegister> AssignedCashRegisters => GetManyRelated(AssignedCashRegistersRelation);

        public IList<UserAccountPermissions> AccountPermissions => GetManyRelated(UserAccountPermissionsRelation);

        /// <summary>
        /// Each flag compares Role with one value, so exactly one flag is true when Role holds one
        /// of these four values.
        /// </summary>
        public bool IsAdmin => Role == UserRole.Admin;
        public bool IsSupervisor => Role == UserRole.Supervisor;
        public bool IsCashier => Role == UserRole.Cashier;
        public bool IsAuditor => Role == UserRole.Auditor;

        [Relation]
        public HasMany<AssignedCashRegister> AssignedCashRegistersRelation()
        {
            return HasMany<AssignedCashRegister>();
        }

        [Relation]
        public HasMany<UserAccountPermissions> UserAccountPermissionsRelation()
        {
            return HasMany<UserAccountPermissions>();
        }
        /// <summary>
        /// Returns the level for one account. An admin always gets Default, whatever rows exist.
        /// For other users, the first matching row wins if there are duplicates, and a missing row
        /// or a null permission also gives Default.
        /// </summary>
        public AccountPermissionLevel GetPermissionLevel(long accountId)
        {
            if (IsAdmin) 
                return AccountPermissionLevel.Default;

            var perm = AccountPermissions
                .Where(x => x.AccountId == accountId)
                .FirstOrDefault();

            return perm?.PermissionLevel ?? AccountPermissionLevel.Default;
        }


        /// <summary>
        /// Determines if the user has permission to see a movement when
        /// it makes part of a transaction, according to the account permission level
        /// </summary>
        public bool CanSeeMovement(Movement movement)
        {
            if (IsAdmin)
                return true;

            var accountId = movement.AccountId;
            var permissionLevel = GetPermissionLevel(accountId);

            // Locked hides the movement whatever transaction it belongs to.
            if (permissionLevel == AccountPermissionLevel.Locked)
                return false;

            // WriteOnly shows a movement only if the user owns its transaction. For example, with
            // WriteOnly on account 5, a movement on account 5 in a transaction made by another
            // user is hidden. The owner check reads movement.Transaction, so that relation has to
            // be loadable for this movement.
            if (permissionLevel == AccountPermissionLevel.WriteOnly && movement.Transaction!.UserId != this.Id)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the user has permission to see the transaction according to the
        /// permissions that they have over each of the affected accounts.
        /// </summary>
        public bool CanAccessTransaction(Transaction transaction)
        {
            if (IsAdmin)
                return true;

            // Checks every movement and stops at the first one that denies access. A transaction
            // with no movements is therefore accessible.
            foreach (var movement in transaction.Movements)
            {
                var accountId = movement.AccountId;
                AccountPermissionLevel permissionLevel = GetPermissionLevel(accountId);

                switch (permissionLevel)
                {
                    case AccountPermissionLevel.Locked:
                        return false;
                    case AccountPermissionLevel.WriteOnly:
                        // This compares against the transaction's own UserId, which is the same
                        // for every movement. So with WriteOnly on any touched account, the whole
                        // transaction is denied unless the user created it.
                        if (transaction.UserId != this.Id)
                        {
                            return false;
                        }

                        break;
                }
            }

            // Reached only when no movement's account was Locked and no WriteOnly account blocked
            // the user. Levels the switch does not list, such as Default, allow access.
            return true;
        }
    }
}
