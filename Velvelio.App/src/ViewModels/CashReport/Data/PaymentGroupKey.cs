/*
 * Picks a payment group key for an account and builds the group from it; cash and payment-method
 * accounts are keyed per account, the other cases by type alone.
 */
namespace Velvelio.App.ViewModels.CashReport.Data
{
    public record struct PaymentGroupKey(PaymentGroupType Type, Models.Account? Account = null)
    {
        public static PaymentGroupKey? Create(Models.Account account, bool isAmmendment)
        {
            if (isAmmendment)
            {
                return new PaymentGroupKey(PaymentGroupType.Ammendment);
            }

            // Any unlisted account type returns null and gets no key; two different client deposit
            // accounts produce equal keys and so fall into one group.
            return account.Type switch
            {
                Models.AccountType.CashAccount => new PaymentGroupKey(PaymentGroupType.Cash, account),
                Models.AccountType.PaymentMethodAccount => new PaymentGroupKey(PaymentGroupType.PaymentMethod, account),
                Models.AccountType.ClientDepositAccount => new PaymentGroupKey(PaymentGroupType.ClientDeposit),
                Models.AccountType.ClientDebtAccount => new PaymentGroupKey(PaymentGroupType.ClientDebt),
                _ => null
            };
        }

        public readonly PaymentGroup CreateGroup()
        {
            return new PaymentGroup(Type, Account);
        }
    }
}
