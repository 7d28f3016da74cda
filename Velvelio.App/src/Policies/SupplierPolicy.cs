/*
 * Controls access to suppliers. Any user may list and view them, and only admins may create,
 * update or delete them. The model argument is never read.
 */
namespace Velvelio.App.Policies
{
    public static class SupplierPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Supplier model)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.Supplier model)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.Supplier model)
        {
            return user.IsAdmin;
        }
    }
}
