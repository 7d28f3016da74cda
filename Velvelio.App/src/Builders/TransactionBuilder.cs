/*
 * Collects signed movements through AddMovement, then Create checks that there are at least two,
 * that any set date is not after now, and that the debits and credits cancel out, all before
 * touching the database. Inside DB.Transaction it checks backdated cash movements against cash
 * closures and saves the transaction header. It then saves each movement under the new transaction
 * ID, sums the net change per account, and applies those sums to the account balances. The created
 * message goes out only after DB.Transaction returns. User and workstation fall back to the
 * signed-in user and the workstation service when they are not set.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;

namespace Velvelio.App.Builders
{
    /// <summary>
    /// Builds a ledger transaction whose movements must sum to zero, and updates account balances
    /// to match.
    /// </summary>
    public class TransactionBuilder : Builder<Transaction>
    {
        /// <summary>
        /// Holds the unsaved movements in the order they were added; their position supplies
        /// MovementNumber and decides the order in which they are saved.
        /// </summary>
        private readonly List<Movement> movements = new List<Movement>();

        public TransactionBuilder(IMessenger? messenger = null)
            : base(messenger)
        {
        }

        public string? Description { get; set; }

        public string? Notes { get; set; }

        public TransactionType Type { get; set; }

        public DateTime? TransactionDate { get; set; }

        public User? User { get; set; }

        public Workstation? Workstation { get; set; }

        public IReadOnlyList<Movement> Movements
        {
            get
            {
                return this.movements;
            }
        }

        /// <summary>
        /// Only the account's ID is stored on the movement, so this overload behaves exactly like
        /// the ID overload.
        /// </summary>
        public TransactionBuilder AddMovement(Account account, decimal amount)
        {
            return this.AddMovement(account.Id, amount);
        }

        public TransactionBuilder AddMovement(long accountId, decimal amount)
        {
            // Zero movements are rejected because they carry no debit or credit.
            if (amount == 0)
            {
                throw new ArgumentOutOfRangeException("amount", "Movement amount cannot be zero");
            }

            // MovementNumber is the 1-based position at the time of adding. Example: the third
            // movement added gets number 3.
            var movement = new Movement
            {
                AccountId = accountId,
                Amount = amount,
                MovementNumber = (byte)(this.movements.Count + 1),
            };

            this.movements.Add(movement);
            // Returns the builder itself so that several AddMovement calls can be chained.
            return this;
        }

        private User GetUser()
        {
            // Falls back to the signed-in user when no user was set.
            return this.User ?? Auth.User();
        }

        private Workstation GetWorkstation()
        {
            if (this.Workstation != null)
            {
                return this.Workstation;
            }

            // Resolved from the service container at the moment Create needs it, not when the
            // builder is built.
            return Ioc.Default.GetRequiredService<WorkstationService>().GetWorkstation();
        }

        public override Transaction Create()
        {
            if (this.movements.Count < 2)
            {
                throw new VelvelioException("At least two movements are required");
            }

            // Future dates are rejected; with no date set, the saved transaction keeps its default
            // date.
            if (this.TransactionDate != null && this.TransactionDate > DateTime.Now)
            {
                throw new CannotCreateTransactionInTheFutureException();
            }

            // The positive total also becomes the transaction's Amount. Example: +30, -20 and -10
            // give an Amount of 30.
            var positiveAmount = 0M;
            var negativeAmount = 0M;

            foreach (var movement in this.movements)
            {
                if (movement.Amount > 0)
                {
                    positiveAmount += movement.Amount;
                }
                else
                {
                    // Zero never lands here, because AddMovement rejects zero amounts.
                    negativeAmount += movement.Amount;
                }
            }

            // Balance check. Example: +30 and -20 and -10 pass; +30 and -25 throw.
            if (positiveAmount + negativeAmount != 0)
            {
                throw new InvalidOperationException("The sum of positive amounts should be equal to the sum of negative amounts");
            }

            var transaction = DB.Transaction(() =>
            {
                // Runs inside the database transaction so the closure check and the writes see the
                // same state.
                this.ValidateMovementsWithPastDate();

                var transaction = new Transaction()
                {
                    Description = StringUtils.TrimToNull(this.Description),
                    Notes = StringUtils.TrimToNull(this.Notes),
                    Type = this.Type,
                    UserId = this.GetUser().Id,
                    WorkstationId = this.GetWorkstation().Id,
                    Amount = positiveAmount,
                };

                // TransactionDate is written only when one was given.
                if (this.TransactionDate != null)
                {
                    transaction.TransactionDate = (DateTime)this.TransactionDate;
                }

                // Saved before the movements so that its ID exists to stamp on each of them.
                transaction.Save();

                // Maps each account ID to its net change, so every account is loaded and saved
                // once. Example: +10 and -4 on account 7 give a single +6.
                var accountsBalanceDelta = new Dictionary<long, decimal>();

                foreach (var movement in this.movements)
                {
                    movement.TransactionId = transaction.Id;
                    movement.Save();

                    // Record the delta in the account balance
                    if (!accountsBalanceDelta.TryGetValue(movement.AccountId, out var previousValue))
                    {
                        previousValue = 0;
                    }

                    accountsBalanceDelta[movement.AccountId] = previousValue + movement.Amount;
                }

                this.UpdateAccountBalances(accountsBalanceDelta);

                return transaction;
            });

            this.Messenger.Send(new EntityChangedMessage<Transaction>(EntityChangeType.Created, transaction));

            return transaction;
        }

        /// <summary>
        /// Backdated entries may not fall on or before the end of the last closure of any cash
        /// register involved, including deleted registers.
        /// </summary>
        private void ValidateMovementsWithPastDate()
        {
            if (this.TransactionDate == null)
            {
                return;
            }

            var transactionDate = (DateTime)this.TransactionDate;

            foreach (var movement in this.movements)
            {
                var account = movement.Account;

                // Only cash accounts are checked; movements on other account types never fail this
                // validation.
                if (account.Type == AccountType.CashAccount)
                {
                    // If no register uses this cash account, cashRegister is null and the movement
                    // passes.
                    var cashRegister = CashRegister
                        .Where("CashAccountId", account.Id)
                        .WithTrashed()
                        .FirstOrDefault();

                    var lastCashClosure = cashRegister?.LastCashClosure;

                    // The comparison includes the ending date itself. Example: a closure ending at
                    // 18:00 blocks a transaction dated 18:00 or earlier and allows one dated
                    // 18:01.
                    if (lastCashClosure != null && lastCashClosure.EndingDate >= transactionDate)
                    {
                        throw new CannotCreateTransactionInCashClosureException();
                    }
                }
            }
        }

        private void UpdateAccountBalances(Dictionary<long, decimal> accountsBalanceDelta)
        {
            foreach (var accountBalanceDelta in accountsBalanceDelta)
            {
                // Deleted accounts are still updated so the balances stay consistent with their
                // movements.
                var account = Account.Where("Id", accountBalanceDelta.Key).WithTrashed().FirstOrDefault();

                if (account is null)
                {
                    // An ID with no matching account row, deleted ones included, stops Create with
                    // this error partway through the balance updates.
                    throw new InvalidOperationException($"Account with ID {accountBalanceDelta.Key} not found");
                }

                // The delta is added as it is, so a positive net movement raises the balance and a
                // negative one lowers it.
                account.BalanceAmount += accountBalanceDelta.Value;
                account.Save();
            }
        }
    }
}
