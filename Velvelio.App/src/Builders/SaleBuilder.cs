/*
 * Collects sale lines and payments in memory, then Create writes a sale and its accounting records
 * inside one DB.Transaction callback. Create checks the flags and the cash register, may first
 * cancel the edited sale's transaction, and normalizes Reference and ClientName. It then builds or
 * reuses a Transaction whose movements group lines and payments by account. CreateLines links each
 * line and payment to its account's movement, updates product stock and runs each payment's extra
 * actions. The created-sale message is sent only after the callback returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.Database;

namespace Velvelio.App.Builders
{
    public class SaleBuilder : Builder<Sale>
    {
        private readonly List<SaleLineInfo> saleLines = new List<SaleLineInfo>();
        private readonly List<SalePaymentInfo> payments = new List<SalePaymentInfo>();

        public SaleBuilder(IMessenger? messenger = null)
            : base(messenger)
        {
        }

        public OperationKind? OperationKind { get; set; }

        public Competence? Competence { get; set; }

        public Client? Client { get; set; }

        public string? ClientName { get; set; }

        public string? Reference { get; set; }

        public CashRegister? CashRegister { get; set; }

        public Transaction? Transaction { get; set; }

        public IReadOnlyList<SaleLineInfo> SaleLines
        {
            get
            {
                return this.saleLines;
            }
        }

        public IReadOnlyList<SalePaymentInfo> Payments
        {
            get
            {
                return this.payments;
            }
        }

        /// <summary>
        /// Sum of line prices; reversed lines carry negated prices, so they lower it.
        /// </summary>
        public decimal SaleLinesTotalAmount
        {
            get
            {
                return this.SaleLines.Sum(x => x.Price);
            }
        }

        /// <summary>
        /// Refund payments hold negative amounts, so ForCashRefund(30) takes 30 off this total;
        /// Create writes this value as Sale.Amount.
        /// </summary>
        public decimal PaymentsTotalAmount
        {
            get
            {
                return this.Payments.Sum(x => x.Amount);
            }
        }

        /// <summary>
        /// Counts only Cash payments, not CashRefund; Create uses it to work out change.
        /// </summary>
        public decimal PaymentsTotalCashAmount
        {
            get
            {
                return this.Payments.Where(x => x.Type == SalePaymentType.Cash).Sum(x => x.Amount);
            }
        }

        public bool IsCancellation { get; set; }

        /// <summary>
        /// Set only within this assembly; when set, Create first cancels this sale's transaction
        /// before writing the new one.
        /// </summary>
        public Sale? EditedSale { get; internal set; }

        public decimal CashReceivedAmount { get; set; }

        public string? Notes { get; set; }

        public bool IsNewVehicle { get; set; }

        public void AddSaleLine(SaleLineInfo saleLine)
        {
            this.saleLines.Add(saleLine);
        }

        public void AddPayment(SalePaymentInfo payment)
        {
            this.payments.Add(payment);
        }

        public override Sale Create()
        {
            // Editing already cancels the old transaction, so combining it with IsCancellation is
            // rejected.
            if (this.EditedSale != null && this.IsCancellation)
            {
                throw new InvalidOperationException("Cannot define a sale as cancellation and as editing sale at the same time.");
            }

            // Checked before any write, because CashRegisterId and every cash payment's account
            // come from it.
            if (this.CashRegister == null)
            {
                throw new InvalidOperationException("Cannot create a sale without a cash register.");
            }

            var sale = DB.Transaction(() =>
            {
                // The edited sale's transaction is cancelled before the replacement transaction is
                // built.
                if (this.EditedSale != null)
                {
                    var transactionBuilder = new CancellationTransactionBuilder(this.Messenger, this.EditedSale.Transaction);
                    transactionBuilder.Create();
                }

                var workstation = Ioc.Default.GetRequiredService<WorkstationService>().GetWorkstation();
                var user = Auth.User();

                // Normalized on the builder itself before CreateTransaction, since the transaction
                // description and the names of new debt or deposit accounts read this.Reference.
                this.Reference = StringUtils.TrimToNull(this.Reference)?.ToUpper();
                this.ClientName = StringUtils.TrimToNull(this.ClientName);

                // A preset Transaction is used as is; CreateLines then needs a movement in it for
                // every line and payment account, or First throws.
                var transaction = this.Transaction ?? this.CreateTransaction(user, workstation);

                // Zero received means no change is recorded; otherwise, 100 received against 80 in
                // Cash payments gives 20 change.
                var change = this.CashReceivedAmount == 0M ? 0M : this.CashReceivedAmount - this.PaymentsTotalCashAmount;

                var sale = new Sale
                {
                    OperationKindId = this.OperationKind?.Id,
                    CompetenceId = this.Competence?.Id,
                    ClientId = this.Client?.Id,
                    ClientName = this.Client is null ? this.ClientName : null,
                    Reference = this.Reference,
                    IsNewVehicle = this.IsNewVehicle,
                    CashRegisterId = this.CashRegister.Id,
                    TransactionId = transaction.Id,
                    EditedSaleId = this.EditedSale?.Id,
                    CashReceivedAmount = this.CashReceivedAmount,
                    CashChangeGivenAmount = change,
                    Amount = this.PaymentsTotalAmount,
                };
                // Saved before CreateLines so lines, payments and debts can use sale.Id.
                sale.Save();

                this.CreateLines(sale, transaction);

                return sale;
            });

            this.Messenger.Send(new EntityChangedMessage<Sale>(EntityChangeType.Created, sale));

            return sale;
        }

        /// <summary>
        /// ("AB12", true) gives "Trámite AB12 (anulación)"; (null, false) gives "Trámite".
        /// </summary>
        public static string GetDescription(string? reference, bool isCancellation)
        {
            return (reference != null ? "Trámite " + reference : "Trámite") + (isCancellation ? " (anulación)" : string.Empty);
        }

        public static string GetDescription(Sale sale)
        {
            // A sale counts as a cancellation when its transaction points at a transaction it
            // cancels.
            var isCancellation = sale.Transaction.CancelsTransaction != null;

            return GetDescription(sale.Reference, isCancellation);
        }

        protected Transaction CreateTransaction(User user, Workstation workstation)
        {
            var transactionBuilder = new TransactionBuilder(this.Messenger)
            {
                Type = TransactionType.Sale,
                User = user,
                Workstation = workstation,
                Description = GetDescription(this.Reference, this.IsCancellation),
                Notes = StringUtils.TrimToNull(this.Notes),
            };

            // One negative movement per account; lines of 30 and 20 on account 5 give a single
            // movement of -50.
            foreach (var productGroup in this.saleLines.GroupBy(saleLine => saleLine.Account.Id, saleLine => saleLine.Price))
            {
                transactionBuilder.AddMovement(productGroup.Key, -productGroup.Sum());
            }

            // The grouping key call creates and caches an account for each new-debt or
            // deposit-refund payment, so each gets its own movement; cash payments all share the
            // register's cash account.
            foreach (var paymentGroup in this.payments.GroupBy(payment => payment.GetAccountOrCreate(this).Id))
            {
                var id = paymentGroup.Key;
                var sum = paymentGroup.Sum(p => p.Amount);

                transactionBuilder.AddMovement(id, sum);
            }

            return transactionBuilder.Create();
        }

        protected void CreateLines(Sale sale, Transaction transaction)
        {
            var movements = transaction.Movements;

            foreach (var saleLine in this.saleLines)
            {
                // Lines sharing an account share the one movement built for it; the stock change
                // below is one unit per line, added back for a cancellation.
                var movement = movements.First(m => m.AccountId == saleLine.Account.Id);

                // If it's a product sale, we update the stock
                saleLine.Product?.IncrementStock(IsCancellation ? 1 : -1);

                var line = new SaleLine
                {
                    Type = saleLine.Type,
                    SaleId = sale.Id,
                    ProductId = saleLine.Product?.Id,
                    DebtId = saleLine.Debt?.Id,
                    Price = saleLine.Price,
                    MovementId = movement.Id,
                };
                line.Save();
            }

            foreach (var paymentInfo in this.payments)
            {
                // Returns the same cached account as during CreateTransaction, so the lookup finds
                // this payment's movement.
                var movement = movements.First(m => m.AccountId == paymentInfo.GetAccountOrCreate(this).Id);

                // Runs before the SalePayment is built because a deposit refund's action sets
                // Deposit, which DepositId reads below; the action also needs sale.Id and
                // movement.Id.
                paymentInfo.PerformExtraActions(this, sale, movement);

                var payment = new SalePayment
                {
                    Type = paymentInfo.Type,
                    SaleId = sale.Id,
                    MovementId = movement.Id,
                    Amount = paymentInfo.Amount,
                    DepositId = paymentInfo.Deposit?.Id,
                    PaymentMethodId = paymentInfo.PaymentMethod?.Id,
                };
                payment.Save();
            }
        }
    }
}
