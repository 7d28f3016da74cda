/*
 * Byte-backed kind of sale line: a product sale or a debt payment.
 */
namespace Velvelio.App.Models
{
    public enum SaleLineType : byte
    {
        Product,
        DebtPayment,
    }
}
