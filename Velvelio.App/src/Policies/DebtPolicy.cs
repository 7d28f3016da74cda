/*
 * Controls access to debts. Anyone may list and view them, and admins plus users in the Supervisor
 * or Cashier role may create and update them. Delete returns false for everyone, so no role may
 * remove a debt through this check.
 */
namespace Velvelio.App.Policies
{
    public static class DebtPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Debt clientDebt)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier;
        }

        public static bool Update(IAuthorizable user, Models.Debt clientDebt)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier;
        }

        public static bool Delete(IAuthorizable user, Models.Debt clientDebt)
        {
            return false;
        }
    }
}
