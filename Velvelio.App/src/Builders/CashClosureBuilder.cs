/*
 * Closes a cash register period. Create requires CashRegister and Period, resolves the current
 * workstation and user, and runs everything else in one database transaction. Inside that block it
 * confirms that no other closure was recorded after the one the caller saw, and recomputes the
 * period's movement ids to compare their count with the caller's list. It then posts an optional
 * cash-difference transaction and one extraction per bank deposit, dated just before the period
 * end. Finally it saves the closure row, links all of those movements to it, and sends a created
 * message from inside the block.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using SqlKata;
using SqlKata.Execution;

namespace Velvelio.App.Builders;

public class CashClosureBuilder : Builder<CashClosure>
{
    public CashRegister CashRegister { get; set; }
    /// <summary>
    /// This is the latest closure the caller believes exists. Null means the caller expects the
    /// register never to have been closed.
    /// </summary>
    public CashClosure? PreviousCashClosure { get; set; }

    public CashRegisterPeriod Period { get; set; }

    public string? Notes { get; set; }

    public decimal StartingCashAmount { get; set; }
    public decimal EndingCashAmount { get; set; }
    public decimal NextOpeningCashAmount { get; set; }

    /// <summary>
    /// Holds the movement ids the caller showed for the period. Only their count is compared with
    /// the ids found at closing time.
    /// </summary>
    public IList<long> ExpectedMovementsIds { get; set; } = new List<long>();

    /// <summary>
    /// This amount is moved from the cash-differences account into the register's cash account.
    /// Zero means no difference transaction is created, and a negative value moves money the other
    /// way.
    /// </summary>
    public decimal DifferenceAmount { get; set; }
    public IList<BankDepositInfo> BankDeposits { get; set; } = new List<BankDepositInfo>();

    public CashClosureBuilder(IMessenger? messenger = null) : base(messenger)
    {
    }

    public override CashClosure Create()
    {
        if (CashRegister is null)
        {
            throw new InvalidOperationException("The cash register must be set before creating a cash closure.");
        }

        if (Period is null)
        {
            throw new InvalidOperationException("The period must be set before creating a cash closure.");
        }

        // Resolved before the database block and passed in, so every transaction created here
        // records the same workstation and user.
        var workstation = Ioc.Default.GetRequiredService<WorkstationService>().GetWorkstation();
        var user = Auth.User();

        return DB.Transaction(() => CreateCashClosure(workstation, user));
    }

    /// <summary>
    /// Returns the newest closure for this register by CreatedAt, or null when it has none.
    /// </summary>
    private CashClosure? GetLastCashClosure()
    {
        return CashClosure.NewQuery()
            .Where("CashRegisterId", CashRegister.Id)
            .OrderByDesc("CreatedAt")
            .FirstOrDefault();
    }

    private void ValidateCashRegisteredAlreadyClosed()
    {
        var actualLastActiveClosure = GetLastCashClosure();

        // Both null passes. Expected none but one exists throws. Expected one but a different one
        // is newest throws. Expected one but none exists passes, since that case is not checked.
        if (PreviousCashClosure is null)
        {
            if (actualLastActiveClosure is null)
            {
                return;
            }

            throw new CashRegisterAlreadyClosedException();
        }

        if (actualLastActiveClosure is not null && !PreviousCashClosure.Equals(actualLastActiveClosure))
        {
            throw new CashRegisterAlreadyClosedException();
        }
    }

    private CashClosure CreateCashClosure(Workstation workstation, User user)
    {
        ValidateCashRegisteredAlreadyClosed();

        // The ids are gathered before the difference and deposit transactions exist, so those new
        // movements are not counted against ExpectedMovementsIds; they are appended later.
        var includedMovementIds = GetIncludedMovementsIds(Period);
        ValidateIncludedMovements(includedMovementIds);

        // New transactions are dated one second before the period end, which keeps them inside the
        // (StartingDate, EndingDate] window that GetIncludedMovementsIds uses. For example, an end
        // at 18:00:00 gives 17:59:59.
        var differenceTransactionDate = Period.EndingDate.AddSeconds(-1);

        var differenceTransaction = CreateDifferenceTransaction(workstation, user, differenceTransactionDate);
        var bankDeposits = CreateBankDeposits(workstation, user, differenceTransactionDate);

        var cashRegister = Period.CashRegister;
        // A period with no StartingDate is stored as starting at the register's creation.
        // DifferenceTransactionId stays null when DifferenceAmount is zero.
        var cashClosure = new CashClosure
        {
            CashRegisterId = cashRegister.Id,
            WorkstationId = workstation.Id,
            UserId = user.Id,
            StartingDate = Period.StartingDate ?? cashRegister.CreatedAt,
            EndingDate = Period.EndingDate,
            StartingCashAmount = StartingCashAmount,
            EndingCashAmount = EndingCashAmount,
            NextOpeningCashAmount = NextOpeningCashAmount,
            DifferenceTransactionId = differenceTransaction?.Id,
            Notes = Notes.TrimToNull()
        };
        cashClosure.Save();

        // The closure is saved first because its Id is needed for the link rows.
        InsertCashClosureIncludedMovements(cashClosure, includedMovementIds, differenceTransaction, bankDeposits);

        Messenger.Send(new EntityChangedMessage<CashClosure>(EntityChangeType.Created, cashClosure));
        return cashClosure;
    }

    private Transaction? CreateDifferenceTransaction(Workstation workstation, User user, DateTime transactionDate)
    {
        if (DifferenceAmount == 0)
        {
            return null;
        }

        // The cash-differences account gets -DifferenceAmount and the register's cash account gets
        // +DifferenceAmount. For example, 20 gives -20 and +20, while -20 flips both signs.
        var description = "Diferencias en " + Period.CashRegister.CashAccount.Name;
        var fromAccountId = Account.GetCashDifferencesAccount().Id;
        var toAccountId = Period.CashRegister.CashAccountId;
        var amount = DifferenceAmount;

        return CreateSimpleTransaction(TransactionType.CashDifferences, workstation, user, description, fromAccountId,
            toAccountId, amount, transactionDate);
    }

    private IList<Transaction> CreateBankDeposits(Workstation workstation, User user, DateTime transactionDate)
    {
        var transactions = new List<Transaction>();

        // Each entry moves its amount out of the register's cash account into the given account,
        // as a separate extraction transaction.
        foreach (var (account, depositAmount) in BankDeposits)
        {
            var description = "Retiro por cierre de " + CashRegister.Name + " hacia " + account.Name;
            var fromAccountId = Period.CashRegister.CashAccountId;
            var toAccountId = account.Id;
            var amount = depositAmount;

            transactions.Add(CreateSimpleTransaction(TransactionType.CashExtraction, workstation, user, description,
                fromAccountId, toAccountId, amount, transactionDate));
        }

        return transactions;
    }

    private Transaction CreateSimpleTransaction(TransactionType type, Workstation workstation, User user,
        string description, long fromAccountId, long toAccountId, decimal amount, DateTime transactionDate)
    {
        var builder = new TransactionBuilder(Messenger)
        {
            Type = type,
            TransactionDate = transactionDate,
            User = user,
            Workstation = workstation,
            Description = description,
        };

        // The two movements net to zero for any amount.
        builder.AddMovement(fromAccountId, -amount);
        builder.AddMovement(toAccountId, amount);
        return builder.Create();
    }

    private void ValidateIncludedMovements(IList<long> includedMovementIds)
    {
        // Only the counts are compared. On a mismatch the closure data is treated as outdated, and
        // both id lists are reported.
        if (includedMovementIds.Count != ExpectedMovementsIds.Count)
        {
            throw new OutdatedCashClosureInfoException
            {
                ExpectedMovementIds = ExpectedMovementsIds,
                ActualMovementIds = includedMovementIds
            };
        }
    }

    /// <summary>
    /// Combines two queries. The first returns every movement of sales made at this register,
    /// filtered by sale creation time. The second returns every movement on the register's cash
    /// account from non-sale transactions, filtered by transaction date. Both windows are open at
    /// StartingDate and closed at EndingDate. Because it is static, it can be called without a
    /// builder, for example to fill ExpectedMovementsIds.
    /// </summary>
    public static IList<long> GetIncludedMovementsIds(CashRegisterPeriod period)
    {
        var fromSalesMovements = DB.Connection().Query("Sales")
            .Select("Movements.Id")
            .Join("Transactions", "Sales.TransactionId", "Transactions.Id")
            .Join("Movements", "Transactions.Id", "Movements.TransactionId")
            .Where("Sales.CashRegisterId", period.CashRegister.Id)
            .Where("Sales.CreatedAt", ">", period.StartingDate)
            .Where("Sales.CreatedAt", "<=", period.EndingDate)
            .Get<MovementIdRow>();
        
        var fromAccountBalanceMovements = DB.Connection().Query("Transactions")
            .Select("Movements.Id")
            .Join("Movements", "Transactions.Id", "Movements.TransactionId")
            .Where("Movements.AccountId", period.CashRegister.CashAccountId)
            .Where("Transactions.Type", "<>", TransactionType.Sale)
            .Where("Transactions.TransactionDate", ">", period.StartingDate)
            .Where("Transactions.TransactionDate", "<=", period.EndingDate)
            .Get<MovementIdRow>();

        // ToList returns a mutable list, which InsertCashClosureIncludedMovements later appends
        // to.
        return fromSalesMovements.Concat(fromAccountBalanceMovements).Select(x => x.Id).ToList();
    }

    private void InsertCashClosureIncludedMovements(CashClosure cashClosure, IList<long> includedMovementsId,
        Transaction? differenceTransaction, IList<Transaction> bankDepositsTransactions)
    {
        // Movements of transactions created during this closure are added to the list before the
        // insert, so the closure links them too.
        if (differenceTransaction is not null)
        {
            foreach (var movement in differenceTransaction.Movements)
            {
                includedMovementsId.Add(movement.Id);
            }
        }

        foreach (var bankDepositTransaction in bankDepositsTransactions)
        {
            foreach (var movement in bankDepositTransaction.Movements)
            {
                includedMovementsId.Add(movement.Id);
            }
        }

        // A period without movements has no rows to link, and an empty insert is not valid SQL.
        if (includedMovementsId.Count == 0)
            return;

        // Writes one multi-row insert of (closure id, movement id) pairs.
        DB.Connection().Query("CashClosureMovement")
            .Insert(new[] { "CashClosureId", "MovementId" },
                includedMovementsId.Select(id => new object[] { cashClosure.Id, id }));
    }

    /// <summary>
    /// Describes one transfer made at closing: the target account and the amount taken from the
    /// register's cash.
    /// </summary>
    public record BankDepositInfo(Account Account, decimal Amount);

    /// <summary>
    /// Row shape used to read the selected Movements.Id column.
    /// </summary>
    private class MovementIdRow
    {
        public long Id { get; set; }
    }
}
