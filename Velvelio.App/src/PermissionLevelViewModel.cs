/*
 * Pairs each account permission level with a position and user-facing Spanish label and
 * description, exposing a fixed list of three choices.
 */
using System.Collections.Generic;
using Velvelio.App.Services;

public record PermissionLevelViewModel(AccountPermissionLevel Value, int Index, string Name, string Description)
{
    /// <summary>
    /// Built once and shared by every caller; each Index matches its position in this list, from 0
    /// to 2.
    /// </summary>
    public static IEnumerable<PermissionLevelViewModel> Options { get; } = new List<PermissionLevelViewModel>
    {
        new (AccountPermissionLevel.Default, 0, "Acceso total (Ver y operar)", "El operador podrá ver el saldo y los movimientos de la cuenta y además podrá realizar operaciones que impacten en la cuenta."),
        new (AccountPermissionLevel.WriteOnly, 1, "Acceso limitado (solo operar)", "El operador no podrá ver el saldo ni los movimientos de la cuenta pero sí realizar alguna operación que impacte en la cuenta."),
        new (AccountPermissionLevel.Locked, 2, "Invisible", "El operador no puede ver la cuenta, su saldo ni sus movimientos. La cuenta es invisible al operador.")
    };
}
