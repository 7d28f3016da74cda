/*
 * Builds value-equal grouping keys from an account, competence and amendment flag, then turns each
 * key into a SupplierGroup.
 */
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.CashReport.Data;

public record struct SupplierGroupKey(
    SupplierGroupType Type, Account Account = null!, Competence Competence = null!)
{
    public static SupplierGroupKey? Create(
    Account account, Competence competence, bool isAmmendment)
    {
        // Amendment wins over account type and stores no account or competence, so all amendments
        // share one key.
        if (isAmmendment)
        {
            return new SupplierGroupKey(SupplierGroupType.Ammendment);
        }

        // Unlisted account types yield null.
        return account.Type switch
        {
            AccountType.SupplierAccount => new SupplierGroupKey(
                  SupplierGroupType.Supplier, account, competence),
            AccountType.ClientDebtAccount => new SupplierGroupKey(
               SupplierGroupType.ClientDebt),
            _ => null,
        };
    }

    /// <summary>
    /// Amendment and client-debt keys built by Create arrive here with null Account and Competence.
    /// </summary>
    public readonly SupplierGroup CreateGroup() => new(
             Type, Account is { Type: AccountType.ClientDebtAccount } ? null : Account,
             Competence);
}
