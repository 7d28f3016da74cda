/*
 * Grouping categories for supplier data in the cash report, including client debt and Ammendment.
 */
namespace Velvelio.App.ViewModels.CashReport.Data
{
    public enum SupplierGroupType
    {
        Supplier,
        ClientDebt,
        Ammendment
    }
}
