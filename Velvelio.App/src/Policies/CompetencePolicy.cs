/*
 * Controls access to competences. Listing and viewing are open to any user, while create, update
 * and delete require IsAdmin. The competence passed in plays no part in the result.
 */
namespace Velvelio.App.Policies
{
    public static class CompetencePolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, Models.Competence competence)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, Models.Competence competence)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, Models.Competence competence)
        {
            return user.IsAdmin;
        }
    }
}
