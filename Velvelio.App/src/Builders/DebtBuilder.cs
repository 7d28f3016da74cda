/*
 * Records a client debt in one database transaction. It creates a dedicated client-debt account
 * and posts a transaction that moves Amount from the adjustments account into it. It then saves a
 * Debt row pointing at the account, the transaction and the debt-side movement, and renames the
 * account with the debt's display id. A created message follows once the block returns.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;

namespace Velvelio.App.Builders;

public class DebtBuilder : Builder<Debt>
{
    public decimal Amount { get; set; }
    public Client? Client { get; set; }
    public string? ClientName { get; set; }
    public string? Reference { get; set; }
    public Sale? Sale { get; set; }
    public string? Notes { get; set; }
    public DateTime TransactionDate { get; set; } = DateTime.Now;

    public DebtBuilder(IMessenger? messenger = null) : base(messenger)
    {
    }

    /// <summary>
    /// A null client name falls back to the walk-in label, and a null reference adds nothing. For
    /// example, client "X" with reference "A12" gives "Deuda de X (A12)".
    /// </summary>
    public static string GetDescription(string? clientName, string? reference)
    {
        clientName ??= "Cliente de paso";
        var referenceString = reference is not null ? $" ({reference})" : "";
        return $"Deuda de {clientName}{referenceString}";
    }

    public static string GetDescription(Debt debt)
    {
        return GetDescription(debt.Client?.Name ?? debt.ClientName, debt.Reference);
    }

    public override Debt Create()
    {
        var createdDebt = DB.Transaction(() =>
        {
            // A linked client's name takes priority over the typed name, and a blank typed name
            // falls back to the walk-in label.
            var clientName = Client?.Name ?? ClientName.TrimToNull() ?? "Cliente de paso";

            var debtAccount = Account.CreateAccount(AccountType.ClientDebtAccount, $"Deuda de {clientName}");

            var trimmedReference = Reference.TrimToNull()?.ToUpper();

            var builder = new TransactionBuilder(Messenger)
            {
                Type = TransactionType.Debt,
                Description = GetDescription(clientName, trimmedReference),
                Notes = Notes.TrimToNull(),
                TransactionDate = TransactionDate
            };

            // The adjustments account gets -Amount and the debt account +Amount, so the pair nets
            // to zero. For example, 100 gives -100 and +100.
            builder.AddMovement(Account.GetAdjustmentsAccount(), -Amount);
            builder.AddMovement(debtAccount, Amount);

            var transaction = builder.Create();

            // Found by account id; the movement was added just above, so First finds it.
            var movement = transaction.Movements.First(m => m.AccountId == debtAccount.Id);

            // ClientName is stored only for walk-in clients and stays null when a Client is
            // linked. Reference is stored trimmed and upper-cased.
            var debt = new Debt
            {
                AccountId = debtAccount.Id,
                ClientId = Client?.Id,
                InitialAmount = Amount,
                ClientName = Client is null ? ClientName.TrimToNull() : null,
                Reference = trimmedReference,
                SaleId = Sale?.Id,
                TransactionId = transaction.Id,
                MovementId = movement.Id
            };
            // Saving first gives the debt the display id that the account rename uses.
            debt.Save();

            //Para que quede más linda, le asigno el ID de la deuda (con numeros) al nombre de la cuenta
            debtAccount.Name = $"Deuda {debt.DisplayId} ({clientName})";
            debtAccount.Save();

            return debt;
        });

        Messenger.Send(new EntityChangedMessage<Debt>(EntityChangeType.Created, createdDebt));

        return createdDebt;
    }
}
