/*
 * Account permission levels with spaced explicit values: 0, 100 and 250.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Services
{
    public enum AccountPermissionLevel
    {
        Default = 0,
        WriteOnly = 100,
        Locked = 250,
    }
}
