/*
 * Palette choices for progress badges: deposits, debts or cash.
 */
namespace Velvelio.App.ViewModels.Entities
{
    public enum ProgressBadgePalette
    {
        Deposits,
        Debts,
        Cash
    }
}
