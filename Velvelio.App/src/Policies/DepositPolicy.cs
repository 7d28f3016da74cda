/*
 * Controls access to deposits. Any user may list and view them, and admins and users in the
 * Supervisor or Cashier role may create and update them. Delete is refused to every user, admins
 * included.
 */
namespace Velvelio.App.Policies
{
    public static class DepositPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Deposit deposit)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier;
        }

        public static bool Update(IAuthorizable user, Models.Deposit deposit)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier;
        }

        public static bool Delete(IAuthorizable user, Models.Deposit deposit)
        {
            return false;
        }
    }
}
