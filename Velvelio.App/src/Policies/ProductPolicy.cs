/*
 * Controls access to products. Every user may list and view them, but creating, updating and
 * deleting require IsAdmin. The product argument is ignored.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Policies
{
    public static class ProductPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Product product)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Product product)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Product product)
        {
            return user.IsAdmin;
        }
    }
}
