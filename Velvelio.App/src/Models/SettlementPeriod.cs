/*
 * Byte-backed settlement intervals with explicit values; Undefined is zero, the default.
 */
namespace Velvelio.App.Models
{
    public enum SettlementPeriod : byte
    {
        Undefined = 0,
        Weekly = 1,
        Fortnightly = 2,
        Monthly = 3,
    }
}
