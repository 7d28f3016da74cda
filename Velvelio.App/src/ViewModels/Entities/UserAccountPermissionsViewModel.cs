/*
 * Wraps one user-account permission pair for editing through a selectable index. The index maps to
 * a permission level through PermissionLevelViewModel.Options. Any effective change to it rewrites
 * the stored row at once. User and Account are loaded lazily by id and cached. Equality and
 * hashing use only the account and user ids, so two wrappers for the same pair compare equal
 * whatever their level.
 */
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database.Eloquent;
using System;
using System.Linq;
using Toolkit = CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.ViewModels.Entities
{
    public class UserAccountPermissionsViewModel : Toolkit.ObservableValidator
    {
        private User user;

        private Account account;

        public UserAccountPermissions Model { get; set; }

        public long AccountId => Model.AccountId;

        public long UserId => Model.UserId;

        /// <summary>
        /// Loaded on first access and then cached. A missing row throws instead of yielding null.
        /// </summary>
        public User User => user ??= User.Find(Model.UserId) ?? throw new Exception("User not found");

        public Account Account => account ??= Account.Find(Model.AccountId) ?? throw new Exception("Account not found");

        public DateTime CreatedAt => Model.CreatedAt;

        /// <summary>
        /// Reads Options by position, so SelectedPermissionIndex must be within its range.
        /// ElementAt throws otherwise, including for -1.
        /// </summary>
        public PermissionLevelViewModel PermissionLevelInfo => PermissionLevelViewModel.Options.ElementAt(SelectedPermissionIndex);

        public AccountPermissionLevel PermissionLevel => PermissionLevelInfo.Value;

        private int GetAccountPermissionIndex(AccountPermissionLevel permissionLevel)
        {
            // Returns the level's position among the values as Enum.GetValues lists them, which is
            // sorted by numeric value. Returns -1 when the level is not among them.
            return Enum.GetValues(typeof(AccountPermissionLevel)).Cast<AccountPermissionLevel>().ToList().IndexOf(permissionLevel);
        }

        private int selectedPermissionIndex;

        public int SelectedPermissionIndex
        {
            get => selectedPermissionIndex;
            set
            {
                // -1 is stored but skipped, so clearing the selection neither notifies the
                // dependent properties nor saves.
                if (SetProperty(ref selectedPermissionIndex, value) && selectedPermissionIndex != -1)
                {
                    OnPropertyChanged(nameof(PermissionLevelInfo));
                    OnPropertyChanged(nameof(PermissionLevel));
                    
                    // Every effective change persists immediately; the constructors set the field
                    // directly, so loading does not save.
                    Save();
                }
            }
        }

        public UserAccountPermissionsViewModel(UserAccountPermissions model)
        {
            Model = model;
            // Model must be set before this line because User reads UserId from it.
            selectedPermissionIndex = GetAccountPermissionIndex(User.GetPermissionLevel(model.AccountId));
        }

        public UserAccountPermissionsViewModel(User user, Account account)
        {
            Model = new UserAccountPermissions(user, account);
            // Builds a new row for the pair in memory. The initial level comes from the user, not
            // from that row.
            selectedPermissionIndex = GetAccountPermissionIndex(user.GetPermissionLevel(account.Id));
        }

        public void Save()
        {
            // Save replaces rather than updates: any rows for this account and user pair are
            // deleted. Then one fresh row is inserted with the currently selected level and the
            // signed-in user as creator.
            var prevPermission = UserAccountPermissions.Where(nameof(UserAccountPermissions.AccountId), "=", AccountId)
                                                       .Where(nameof(UserAccountPermissions.UserId), "=", UserId).Get();

            if (prevPermission.Count() > 0)
            {
                UserAccountPermissions.Where(nameof(UserAccountPermissions.AccountId), "=", AccountId)
                                      .Where(nameof(UserAccountPermissions.UserId), "=", UserId).Delete();
            }

            var permissionModel = new UserAccountPermissions();
            permissionModel.AccountId = AccountId;
            permissionModel.UserId = UserId;
            permissionModel.PermissionLevel = PermissionLevel;
            permissionModel.CreatedByUserId = Services.Auth.UserId();
            permissionModel.Save();
        }

        /// <summary>
        /// Only the pair identifies a wrapper. Model, level and cached entities are ignored,
        /// matching GetHashCode.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is UserAccountPermissionsViewModel viewModel &&
                   AccountId == viewModel.AccountId &&
                   UserId == viewModel.UserId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AccountId, UserId);
        }
    }
}
