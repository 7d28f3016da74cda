/*
 * Controls access to cash registers by combining roles with register assignments. Listing is open
 * to everyone, while the overview, create, update and delete checks go to admins and supervisors.
 * Viewing a single register also passes for a User assigned to it, and closing depends only on
 * assignment. The assignment checks work only when the IAuthorizable is a concrete User; any other
 * caller gets false.
 */
using Velvelio.App.Models;
using System.Linq;

namespace Velvelio.App.Policies
{
    public static class CashRegisterPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool ViewOverview(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        /// <summary>
        /// Admins and supervisors pass here before any assignment lookup is made.
        /// </summary>
        public static bool View(IAuthorizable user, Models.CashRegister cashRegister)
        {
            if(ViewOverview(user))
            {
                return true;
            }

            // Example: a cashier whose AssignedCashRegisters hold register ids 3 and 7 may view
            // register 7 but not register 5.
            if (user is User userCredentials)
            {
                return userCredentials.AssignedCashRegisters.Any(m => m.CashRegisterId == cashRegister.Id);
            }
            return false;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        public static bool Update(IAuthorizable user, Models.CashRegister cashRegister)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }

        /// <summary>
        /// There is no admin or supervisor shortcut here: even an admin must be assigned to the
        /// register to close it.
        /// </summary>
        public static bool Close(IAuthorizable user, Models.CashRegister cashRegister)
        {
            if(user is User _user)
            {
                return _user.AssignedCashRegisters.Any(m => m.CashRegisterId == cashRegister.Id);
            }
            return false;
        }

        /// <summary>
        /// True when the User has at least one assignment to any register; a User with an empty
        /// list gets false.
        /// </summary>
        public static bool CloseAny(IAuthorizable user)
        {
            if (user is User _user)
            {
                return _user.AssignedCashRegisters.Any();
            }
            return false;
        }

        public static bool Delete(IAuthorizable user, Models.CashRegister cashRegister)
        {
            return user.IsAdmin || user.Role == Models.UserRole.Supervisor;
        }
    }
}
