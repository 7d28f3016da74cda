/*
 * Controls access to cash closures. Everyone may list and view them, and admins and supervisors
 * may create them. Delete returns false for every user, including admins.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Policies
{
    public static class CashClosurePolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.CashClosure cashClosure)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == UserRole.Supervisor;
        }

        public static bool Delete(IAuthorizable user, Models.CashClosure cashClosure)
        {
            return false;
        }
    }
}
