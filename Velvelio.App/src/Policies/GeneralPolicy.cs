/*
 * Business status is visible only to admins and to users in the Supervisor role.
 */
namespace Velvelio.App.Policies
{
    public static class GeneralPolicy
    {
        public static bool ViewBusinessStatus(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }
    }
}
