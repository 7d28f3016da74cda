/*
 * Holds the permission checks for assigned cash registers. Listing, viewing, creating, updating
 * and deleting all pass only for admins or for users whose Role is Supervisor. None of the methods
 * reads the register argument, so the answer depends on the user alone.
 */
namespace Velvelio.App.Policies
{
    public static class AssignedCashRegisterPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        /// <summary>
        /// Example: a Cashier without admin rights gets false here for any register, including one
        /// assigned to them.
        /// </summary>
        public static bool View(IAuthorizable user, Models.AssignedCashRegister cashRegister)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        public static bool Update(IAuthorizable user, Models.AssignedCashRegister cashRegister)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        public static bool Delete(IAuthorizable user, Models.AssignedCashRegister cashRegister)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }
    }
}
