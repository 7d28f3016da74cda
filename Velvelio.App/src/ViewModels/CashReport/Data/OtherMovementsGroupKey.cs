/*
 * Maps a movement to a grouping key: every amendment shares one key with no account, while each
 * regular movement gets a key for its own account.
 */
namespace Velvelio.App.ViewModels.CashReport.Data
{
    /// <summary>
    /// Record struct equality compares both Type and Account, so keys for the same account are
    /// equal.
    /// </summary>
    public record struct OtherMovementsGroupKey(OtherMovementsGroupType Type, Models.Account? Account = null)
    {
        public static OtherMovementsGroupKey? Create(Models.Account account, bool isAmmendment)
        {
            if (isAmmendment)
            {
                return new OtherMovementsGroupKey(OtherMovementsGroupType.Ammendment);
            }

            return new OtherMovementsGroupKey(OtherMovementsGroupType.Regular, account);
        }

        public readonly OtherMovementsGroup CreateGroup()
        {
            return new OtherMovementsGroup(Type, Account);
        }
    }
}
