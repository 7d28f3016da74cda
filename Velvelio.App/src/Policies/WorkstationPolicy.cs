/*
 * Controls access to workstations. Anyone may list and view them, and only admins may update or
 * delete them. Create returns false for every user, admins included.
 */
namespace Velvelio.App.Policies
{
    public static class WorkstationPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Workstation workstation)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return false;
        }

        public static bool Update(IAuthorizable user, Models.Workstation workstation)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.Workstation workstation)
        {
            return user.IsAdmin;
        }
    }
}
