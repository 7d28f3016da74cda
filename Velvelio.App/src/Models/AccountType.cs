/*
 * Byte-backed account categories; values follow declaration order, so reordering members changes
 * their numbers.
 */
namespace Velvelio.App.Models
{
    public enum AccountType : byte
    {
        ExpensesAccount,
        CashAccount,
        PaymentMethodAccount,
        BankAccount,
        CashDifferencesAccount,
        PaymentMethodFeesAccount,
        SupplierAccount,
        IncomeAccount,
        AdjustmentsAccount,
        ClientDebtAccount,
        ClientDepositAccount,
    }
}
