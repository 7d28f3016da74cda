/*
 * Controls access to movements. Everyone may list and view them, and admins and users in the
 * Supervisor or Cashier role may create them. Update and Delete return false for all users, so
 * these checks never allow a recorded movement to be changed or removed.
 */
namespace Velvelio.App.Policies
{
    public static class MovementPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Movement movement)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier;
        }

        public static bool Update(IAuthorizable user, Models.Movement movement)
        {
            return false;
        }

        public static bool Delete(IAuthorizable user, Models.Movement movement)
        {
            return false;
        }
    }
}
