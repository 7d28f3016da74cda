/*
 * Byte-backed payment kinds; SalePaymentInfo gives both refund kinds negative amounts.
 */
namespace Velvelio.App.Models
{
    public enum SalePaymentType : byte
    {
        Cash,
        PaymentMethod,
        Deposit,
        Debt,
        CashRefund,
        DepositRefund,
    }
}
