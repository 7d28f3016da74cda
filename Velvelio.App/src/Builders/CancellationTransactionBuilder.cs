/*
 * Voids an existing transaction by building a reversing one. Inside a single database transaction
 * it reloads the original with its movements and their accounts, checks that it can be voided, and
 * creates a mirror transaction whose movements carry negated amounts. It then links the original
 * to that mirror and, for sales, also builds a cancellation sale. The static pre-validation can
 * also be called on its own to learn why voiding would be refused. An update message for the
 * original is sent only after the database block returns.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.Builders;

public class CancellationTransactionBuilder : Builder<Transaction>
{
    public CancellationTransactionBuilder(IMessenger? messenger = null, Transaction? transaction = null) : base(
        messenger)
    {
        Transaction = transaction;
    }

    public Transaction? Transaction { get; set; }

    public override Transaction Create()
    {
        if (Transaction is null)
        {
            // The transaction to void can come from the constructor or the property, but it must
            // be set before any database work starts.
            throw new InvalidOperationException("Transaction cannot be null");
        }

        var newCancellationTransaction = DB.Transaction(() =>
        {
            // Refreshing and loading inside the database block makes the checks and negated
            // amounts use current balances and movements rather than the caller's copy. The nested
            // path loads each movement's Account, which PerformPreValidations reads.
            Transaction.Refresh();
            Transaction.Load($"{nameof(Transaction.Movements)}.{nameof(Movement.Account)}");

            if (!PerformPreValidations(Transaction, out var error))
            {
                // Throwing here leaves the block before any reversing transaction is built.
                throw error;
            }

            // When the trimmed description is null the shorter text is used, with no trailing
            // colon. For example, transaction 42 with description "Venta" gives "Anulación de
            // transacción #42: Venta".
            var originalDescription = Transaction.Description?.TrimToNull();

            var builder = new TransactionBuilder(Messenger)
            {
                Type = Transaction.Type,
                Description = originalDescription is null
                    ? $"Anulación de transacción #{Transaction.Id}"
                    : $"Anulación de transacción #{Transaction.Id}: {originalDescription}"
            };

            // Each movement is copied in movement-number order with its amount negated, so every
            // account gets the opposite of its original change. For example, +150 on a cash
            // account becomes -150 on the same account.
            foreach (var movement in Transaction.Movements.OrderBy(m => m.MovementNumber))
            {
                builder.AddMovement(movement.Account, -movement.Amount);
            }

            // Adjusting transaction date to the end of the day
            if (Transaction.Type is TransactionType.PaymentMethodSettlement or TransactionType.SupplierSettlement)
            {
                var originalTransactionDate = Transaction.TransactionDate;
                // Only the two settlement types get a fixed time, and they keep the original day.
                // For example, an original at 14:15 becomes 23:59:59 of that day. Other types
                // leave builder.TransactionDate untouched.
                builder.TransactionDate = new DateTime(
                    year: originalTransactionDate.Year,
                    month: originalTransactionDate.Month,
                    day: originalTransactionDate.Day,
                    hour: 23,
                    minute: 59,
                    second: 59
                );
            }

            var cancellationTransaction = builder.Create();
            // The link can only be set after builder.Create, because it needs the new Id. Saving
            // it is what makes a later void attempt fail the VoidedByTransactionId check.
            Transaction.VoidedByTransactionId = cancellationTransaction.Id;
            // A voided-by relation read before the link is dropped, so the next read finds it.
            Transaction.UnsetRelation(nameof(Transaction.VoidedByTransaction));
            Transaction.Save();

            // Runs after the link is saved. Only sales have a document to reverse.
            VoidDocuments(Transaction, cancellationTransaction);

            return cancellationTransaction;
        });

        // Placed after DB.Transaction returns, so listeners hear nothing when the block threw.
        Messenger.Send(new EntityChangedMessage<Transaction>(EntityChangeType.Updated, Transaction));

        return newCancellationTransaction;
    }

    /// <summary>
    /// Returns false with the reason in error, checking three cases in order: the transaction is
    /// itself a cancellation, it was already voided, or reversing it would leave a client debt
    /// account below zero or a client deposit account above zero. It needs Movements and each
    /// Account to be loaded.
    /// </summary>
    public static bool PerformPreValidations(Transaction transaction, [NotNullWhen(false)] out VelvelioException? error)
    {
        if (transaction.CancelsTransaction is not null)
        {
            error = new CannotVoidCancellationTransactionException();
            return false;
        }

        if (transaction.VoidedByTransactionId is not null)
        {
            error = new CannotVoidAlreadyVoidTransactionException(transaction);
            return false;
        }

        // Reversal subtracts each movement's amount from its account balance. For example, a debt
        // account at 100 with a movement of 150 would end at -50, so its Debt is reported. Deposit
        // accounts are the mirror case and fail when they would end above zero.
        var clientsDebtsToBeInvalid = transaction.Movements
            .Where(m => m.Account.Type == AccountType.ClientDebtAccount)
            .Where(m => m.Account.BalanceAmount - m.Amount < 0)
            .Select(m => m.Account.Debt!)
            .ToList();
        
        var clientDepositsToBeInvalid = transaction.Movements
            .Where(m => m.Account.Type == AccountType.ClientDepositAccount)
            .Where(m => m.Account.BalanceAmount - m.Amount > 0)
            .Select(m => m.Account.Deposit!)
            .ToList();
        
        if(clientsDebtsToBeInvalid.Any() || clientDepositsToBeInvalid.Any())
        {
            error = new CannotVoidTransactionWithInvalidAccountsException(transaction, clientsDebtsToBeInvalid, clientDepositsToBeInvalid);
            return false;
        }

        error = null;
        return true;
    }

    /// <summary>
    /// Any other transaction type, and a sale transaction without a Sale record, passes through
    /// with no document change.
    /// </summary>
    private void VoidDocuments(Transaction originalTransaction, Transaction cancellationTransaction)
    {
        if (originalTransaction.Type is TransactionType.Sale && originalTransaction.Sale is not null)
        {
            VoidSale(originalTransaction.Sale, cancellationTransaction);
        }
    }

    private void VoidSale(Sale sale, Transaction cancellationTransaction)
    {
        // Lines are loaded together with their products before reverse line info is built from
        // them.
        sale.Load($"{nameof(Sale.SaleLines)}.{nameof(SaleLine.Product)}");

        // The reversing sale copies the original's register, client, competence and operation
        // kind. It is attached to the cancellation transaction, flagged as a cancellation, and
        // carries the negated cash received amount.
        var builder = new SaleBuilder(Messenger)
        {
            CashRegister = sale.CashRegister,
            Client = sale.Client,
            Competence = sale.Competence,
            Reference = sale.Reference?.ToUpper(),
            OperationKind = sale.OperationKind,
            Transaction = cancellationTransaction,
            IsCancellation = true,
            CashReceivedAmount = -(sale.CashReceivedAmount)
        };

        foreach (var saleLine in sale.SaleLines)
        {
            builder.AddSaleLine(SaleLineInfo.ForReverseSale(saleLine));
        }

        foreach (var salePayment in sale.SalePayments)
        {
            builder.AddPayment(SalePaymentInfo.ForReverseSale(salePayment));
        }

        builder.Create();
    }
}
