/*
 * Lists the supported database engines, with explicit values starting at one.
 */
namespace Velvelio.App.Services
{
    public enum DatabaseDriver
    {
        SqlServer = 1,
        MySql = 2,
        Sqlite = 3
    }
}
