/*
 * Controls access to user accounts. Listing, creating, changing roles and deleting need an admin,
 * while View is open to everyone.
 */
namespace Velvelio.App.Policies
{
    public static class UserPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            // Only a signed-in admin may list users.
            return user != null && user.IsAdmin;
        }

        public static bool View(IAuthorizable user, Models.User model)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool UpdateRole(IAuthorizable user, Models.User model)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.User model)
        {
            // A user who is not an admin may still edit the record whose Id equals their own.
            return user.IsAdmin || user.Id == model.Id;
        }

        public static bool Delete(IAuthorizable user, Models.User model)
        {
            // An admin is refused when the Ids match, so an admin cannot delete their own account.
            return user.IsAdmin && user.Id != model.Id;
        }
    }
}
