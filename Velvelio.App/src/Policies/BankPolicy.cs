/*
 * Controls access to banks. Any user may list and view banks, while creating, updating and
 * deleting need IsAdmin. The bank argument is never consulted.
 */
namespace Velvelio.App.Policies
{
    public static class BankPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Bank bank)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.Bank bank)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.Bank bank)
        {
            return user.IsAdmin;
        }
    }
}
