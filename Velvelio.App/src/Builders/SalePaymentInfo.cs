/*
 * Describes one sale payment before it is saved and resolves the account it posts to. The factory
 * methods reject amounts that are zero or negative and store refunds as negative amounts. Cash
 * payments resolve to the register's cash account. New-debt and deposit-refund payments create and
 * save their own account on first lookup and queue an extra action. SaleBuilder runs that action
 * once the sale and movement exist; it writes the Debt or Deposit record and renames the account.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;

namespace Velvelio.App.Builders
{
    public class SalePaymentInfo
    {
        /// <summary>
        /// Holds at most one action, set when a debt or deposit-refund account is created; null for
        /// all other payments.
        /// </summary>
        private Action<SaleBuilder, Sale, Movement>? extraActions;

        private SalePaymentInfo()
        {
        }

        public SalePaymentType Type { get; private init; }

        /// <summary>
        /// Null for cash, new-debt and deposit-refund payments; GetAccountOrCreate fills it for the
        /// last two.
        /// </summary>
        private Account? Account { get; set; }

        public decimal Amount { get; private init; }

        public PaymentMethod? PaymentMethod { get; private init; }

        /// <summary>
        /// The private setter lets the deposit-refund extra action store the new Deposit.
        /// </summary>
        public Deposit? Deposit { get; private set; }

        public Debt? Debt { get; private init; }

        public static SalePaymentInfo ForCash(decimal amount)
        {
            AssertPositiveAmount(amount);

            return new SalePaymentInfo
            {
                Type = SalePaymentType.Cash,
                Amount = amount,
            };
        }

        public static SalePaymentInfo ForPaymentMethod(PaymentMethod paymentMethod, decimal amount)
        {
            AssertPositiveAmount(amount);

            return new SalePaymentInfo
            {
                Type = SalePaymentType.PaymentMethod,
                Account = paymentMethod.Account,
                Amount = amount,
                PaymentMethod = paymentMethod,
            };
        }

        public static SalePaymentInfo ForNewDebt(decimal amount)
        {
            AssertPositiveAmount(amount);

            return new SalePaymentInfo
            {
                Type = SalePaymentType.Debt,
                Amount = amount,
            };
        }

        public static SalePaymentInfo ForDeposit(Deposit deposit, decimal amount)
        {
            AssertPositiveAmount(amount);
            
            return new SalePaymentInfo
            {
                Type = SalePaymentType.Deposit,
                Account = deposit.Account,
                Amount = amount,
                Deposit = deposit,
            };
        }

        /// <summary>
        /// Stored negated: ForDepositRefund(50) holds -50, so it lowers the sale's payment total.
        /// </summary>
        public static SalePaymentInfo ForDepositRefund(decimal amount)
        {
            AssertPositiveAmount(amount);

            return new SalePaymentInfo
            {
                Type = SalePaymentType.DepositRefund,
                Amount = -amount,
            };
        }

        public static SalePaymentInfo ForCashRefund(decimal amount)
        {
            AssertPositiveAmount(amount);

            return new SalePaymentInfo
            {
                Type = SalePaymentType.CashRefund,
                Amount = -amount,
            };
        }

        /// <summary>
        /// Reverses a saved payment: same type and links, negated amount, and the account taken
        /// from its movement so no new account is created.
        /// </summary>
        public static SalePaymentInfo ForReverseSale(SalePayment payment)
        {
            return new SalePaymentInfo
            {
                Type = payment.Type,
                Account = payment.Movement.Account,
                Amount = -payment.Amount,
                PaymentMethod = payment.PaymentMethod,
                Deposit = payment.Deposit,
                Debt = payment.Debt,
            };
        }

        /// <summary>
        /// Zero is rejected as well as negative amounts.
        /// </summary>
        private static void AssertPositiveAmount(decimal amount)
        {
            if (amount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), "The amount must be a positive number.");
            }
        }

        /// <summary>
        /// SaleBuilder calls this twice per payment, in CreateTransaction and CreateLines; caching
        /// the created account makes both calls return the same one.
        /// </summary>
        public Account GetAccountOrCreate(SaleBuilder builder)
        {
            if (this.Account != null)
            {
                return this.Account;
            }

            // Not cached: each call reads the builder's current cash register.
            if (this.Type == SalePaymentType.Cash || this.Type == SalePaymentType.CashRefund)
            {
                var cashAccount = builder.CashRegister?.CashAccount;

                if (cashAccount is null)
                {
                    throw new InvalidOperationException("The cash register must be set to use cash payments.");
                }

                return cashAccount;
            }

            if (this.Type == SalePaymentType.Debt)
            {
                this.Account = this.CreateNewDebtAccount(builder);
                return this.Account;
            }

            if (this.Type == SalePaymentType.DepositRefund)
            {
                this.Account = this.CreateNewDepositAccount(builder);
                return this.Account;
            }

            // Reached by payment-method or deposit payments whose account is null.
            throw new InvalidOperationException("The payment type is not supported.");
        }

        /// <summary>
        /// The account is saved at once so its Id can key the transaction movement; its first name
        /// joins client name and reference, giving " - AB12" when there is no client.
        /// </summary>
        private Account CreateNewDebtAccount(SaleBuilder builder)
        {
            var account = new Account
            {
                Name = builder.Client?.Name + " - " + builder.Reference,
                Type = AccountType.ClientDebtAccount,
            };
            account.Save();

            // We set the extra action to create the debt and not the account, because we need the movement ID to be able to update the account name
            this.extraActions = (builder, sale, movement) =>
            {
                var debt = new Debt()
                {
                    AccountId = account.Id,
                    ClientId = sale.ClientId,
                    ClientName = sale.ClientName,
                    InitialAmount = this.Amount,
                    Reference = builder.Reference?.ToUpper(),
                    MovementId = movement.Id,
                    TransactionId = movement.TransactionId,
                    SaleId = sale.Id,
                };
                debt.Save();

                builder.Messenger.Send(new EntityChangedMessage<Debt>(EntityChangeType.Created, debt));

                // Transaction 42 and movement 7 give "Deuda #42/7 (name)"; the name falls back to
                // the sale's ClientName, then "Cliente de paso".
                account.Name = $"Deuda #{debt.TransactionId}/{debt.MovementId} ({builder.Client?.Name ?? sale.ClientName ?? "Cliente de paso"})";
                account.Save();
            };

            return account;
        }

        private Account CreateNewDepositAccount(SaleBuilder builder)
        {
            var account = new Account
            {
                Name = builder.Client?.Name + " - " + builder.Reference,
                Type = AccountType.ClientDepositAccount,
            };
            account.Save();

            // We set the extra action to create the deposit and not the account, because we need the movement ID to be able to update the account name
            this.extraActions = (builder, sale, movement) =>
            {
                // InitialAmount negates the refund's negative Amount, so ForDepositRefund(50)
                // creates a deposit of 50.
                var deposit = new Deposit()
                {
                    AccountId = account.Id,
                    ClientId = sale.ClientId,
                    ClientName = sale.ClientName,
                    InitialAmount = -this.Amount,
                    Reference = builder.Reference?.ToUpper(),
                    MovementId = movement.Id,
                    TransactionId = movement.TransactionId,
                    SaleId = sale.Id,
                };
                deposit.Save();

                builder.Messenger.Send(new EntityChangedMessage<Deposit>(EntityChangeType.Created, deposit));

                account.Name = $"Depósito #{deposit.TransactionId} ({builder.Client?.Name ?? sale.ClientName ?? "Cliente de paso"})";
                account.Save();

                // Lets SaleBuilder write this deposit's Id on the SalePayment saved right after.
                this.Deposit = deposit;
            };

            return account;
        }

        /// <summary>
        /// Does nothing for payments without a queued action.
        /// </summary>
        public void PerformExtraActions(SaleBuilder builder, Sale sale, Movement movement)
        {
            this.extraActions?.Invoke(builder, sale, movement);
        }
    }
}
