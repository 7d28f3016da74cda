/*
 * Controls access to sales. Everyone may list and view them, and Delete returns false for every
 * user. Create and Update need two things: an admin, Supervisor or Cashier user, and a non-null
 * result from AssignedCashRegister.GetCurrent.
 */
namespace Velvelio.App.Policies
{
    public static class SalePolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Sale sale)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            // Because && short-circuits, GetCurrent runs only once the role test has passed; an
            // admin still gets false while GetCurrent returns null.
            return (user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier) && (Models.AssignedCashRegister.GetCurrent() != null);
        }

        public static bool Update(IAuthorizable user, Models.Sale sale)
        {
            return (user.IsAdmin || user.Role == Models.UserRole.Supervisor || user.Role == Models.UserRole.Cashier) && (Models.AssignedCashRegister.GetCurrent() != null);
        }

        public static bool Delete(IAuthorizable user, Models.Sale sale)
        {
            return false;
        }
    }
}
