/*
 * Records a client deposit received into exactly one target: a cash register's cash account or a
 * bank's account. Inside one database transaction it creates a client-deposit account and posts a
 * transaction that credits the target with Amount and debits the deposit account. It then saves a
 * Deposit row linked to the account, the transaction and the deposit-side movement, and renames
 * the account with the transaction id. A created message follows after the block returns.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;

namespace Velvelio.App.Builders;

public class DepositBuilder : Builder<Deposit>
{
    public decimal Amount { get; set; }
    public Bank? Bank { get; set; }
    public CashRegister? CashRegister { get; set; }
    public Client? Client { get; set; }
    public string? ClientName { get; set; }
    public string? Reference { get; set; }
    public string? Notes { get; set; }
    public DateTime TransactionDate { get; set; } = DateTime.Now;

    public DepositBuilder(IMessenger? messenger = null) : base(messenger)
    {
    }

    /// <summary>
    /// Follows the same rules as the debt description, with a different prefix; a null reference
    /// adds no parentheses.
    /// </summary>
    public static string GetDescription(string? clientName, string? reference)
    {
        clientName ??= "Cliente de paso";
        var referenceString = reference is not null ? $" ({reference})" : "";
        return $"Depósito de {clientName}{referenceString}";
    }

    public static string GetDescription(Deposit deposit)
    {
        return GetDescription(deposit.Client?.Name ?? deposit.ClientName, deposit.Reference);
    }

    public override Deposit Create()
    {
        // Setting both targets throws here, and setting neither throws through the null-coalescing
        // chain below. Both checks run before any database work.
        if (CashRegister is not null && Bank is not null)
        {
            throw new InvalidOperationException("A deposit cannot be made to both a bank and a cash register.");
        }

        var toAccount = CashRegister?.CashAccount ?? Bank?.Account ??
            throw new InvalidOperationException("A deposit must be made to either a bank or a cash register.");

        var createdDeposit = DB.Transaction(() =>
        {
            var clientName = Client?.Name ?? ClientName.TrimToNull() ?? "Cliente de paso";

            var depositAccount = Account.CreateAccount(AccountType.ClientDepositAccount, $"Depósito de {clientName}");

            var trimmedReference = Reference.TrimToNull()?.ToUpper();

            var builder = new TransactionBuilder(Messenger)
            {
                Type = TransactionType.Deposit,
                Description = GetDescription(clientName, trimmedReference),
                Notes = Notes.TrimToNull(),
                TransactionDate = TransactionDate
            };

            // The target gets +Amount and the deposit account -Amount. For example, 300 gives +300
            // and -300, so the deposit account starts negative, which is the side the cancellation
            // checks keep at or below zero.
            builder.AddMovement(toAccount, Amount);
            builder.AddMovement(depositAccount, -Amount);

            var transaction = builder.Create();

            // Matched through the loaded Account rather than through AccountId.
            var movement = transaction.Movements.First(m => m.Account.Id == depositAccount.Id);

            var deposit = new Deposit
            {
                AccountId = depositAccount.Id,
                BankId = Bank?.Id,
                CashRegisterId = CashRegister?.Id,
                ClientId = Client?.Id,
                InitialAmount = Amount,
                ClientName = Client is null ? ClientName.TrimToNull() : null,
                Reference = trimmedReference,
                TransactionId = transaction.Id,
                MovementId = movement.Id
            };
            deposit.Save();

            // The name uses the transaction id, not a deposit id. For example, transaction 57
            // gives "Depósito #57 (name)".
            depositAccount.Name = $"Depósito #{transaction.Id} ({clientName})";
            depositAccount.Save();

            return deposit;
        });

        Messenger.Send(new EntityChangedMessage<Deposit>(EntityChangeType.Created, createdDeposit));

        return createdDeposit;
    }
}
