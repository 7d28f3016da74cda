/*
 * Exposes the identity, role and admin flag that authorization checks read.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Policies
{
    public interface IAuthorizable
    {
        long Id { get; }
        UserRole Role { get; }
        bool IsAdmin { get; }
    }
}
