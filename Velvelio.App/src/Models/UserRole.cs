/*
 * Byte-backed user roles; Admin is 100, apart from the consecutive 0 to 2.
 */
namespace Velvelio.App.Models
{
    public enum UserRole : byte
    {
        Auditor = 0,
        Cashier = 1,
        Supervisor = 2,
        Admin = 100,
    }
}
