/*
 * Names the drop operations for columns, indexes, foreign, primary and unique keys.
 */
namespace Velvelio.Database.Schema
{
    public enum CommandType
    {
        DropColumn,
        DropIndex,
        DropForeign,
        DropPrimary,
        DropUnique
    }
}
