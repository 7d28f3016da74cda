/*
 * Controls access to clients. Every user may list and view clients, but creating, updating and
 * deleting need IsAdmin. The client argument is never read.
 */
namespace Velvelio.App.Policies
{
    public static class ClientPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Client client)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.Client client)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.Client client)
        {
            return user.IsAdmin;
        }
    }
}
