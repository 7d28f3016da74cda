/*
 * Controls access to operation kinds. Any user may list and view them, and only admins may create,
 * update or delete them. The operationKind parameter never affects the answer.
 */
namespace Velvelio.App.Policies
{
    public static class OperationKindPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.OperationKind operationKind)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.OperationKind operationKind)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.OperationKind operationKind)
        {
            return user.IsAdmin;
        }
    }
}
