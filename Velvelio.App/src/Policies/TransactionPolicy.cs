/*
 * Controls access to transactions. All users may list and view them, and admins and users in the
 * Supervisor or Cashier role may create them. Update and Delete return false for everyone, so
 * these checks never allow a transaction to be edited or removed.
 */
namespace Velvelio.App.Policies
{
    public static class TransactionPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Transaction transaction)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier;
        }

        public static bool Update(IAuthorizable user, Models.Transaction transaction)
        {
            return false;
        }

        public static bool Delete(IAuthorizable user, Models.Transaction transaction)
        {
            return false;
        }
    }
}
