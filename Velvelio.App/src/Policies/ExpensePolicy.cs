/*
 * Controls access to expenses. Viewing and listing are open to all users, while creating, updating
 * and deleting are limited to admins. The expense argument is ignored by every check.
 */
namespace Velvelio.App.Policies
{
    public static class ExpensePolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Expense expense)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.Expense expense)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.Expense expense)
        {
            return user.IsAdmin;
        }
    }
}
