/*
 * Categories by which the cash report groups payment data, including client deposits and debts.
 */
namespace Velvelio.App.ViewModels.CashReport.Data
{
    public enum PaymentGroupType
    {
        Cash,
        PaymentMethod,
        ClientDeposit,
        ClientDebt,
        Ammendment
    }
}
