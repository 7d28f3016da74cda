/*
 * Distinguishes primary, plain and unique indexes.
 */
namespace Velvelio.Database.Schema
{
    public enum IndexType
    {
        Primary,
        Index,
        Unique
    }
}
