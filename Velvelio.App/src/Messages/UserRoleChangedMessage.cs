/*
 * Message announcing a user's role change, carrying the user and the roles before and after.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Messages
{
    public class UserRoleChangedMessage
    {
        public User User { get; }
        public UserRole OldRole { get; }
        public UserRole NewRole { get; }

        public UserRoleChangedMessage(User user, UserRole oldRole, UserRole newRole)
        {
            User = user;
            OldRole = oldRole;
            NewRole = newRole;
        }
    }
}
