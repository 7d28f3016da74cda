/*
 * Byte-backed transaction categories whose explicit values fix each member's number; no member has
 * the value 10.
 */
namespace Velvelio.App.Models
{
    public enum TransactionType : byte
    {
        Other = 0,
        Sale = 1,
        CashDifferences = 2,
        CashExtraction = 3,
        Deposit = 4,
        PaymentMethodSettlement = 5,
        ExpensePayment = 6,
        CashTransfer = 7,
        SupplierSettlement = 8,
        DepositRefund = 9,
        AccountAdjustment = 11,
        Debt = 12,
        BankTransfer = 13,
    }
}
