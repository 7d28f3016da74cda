using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// Money a client left with the business, held as the negative balance of its own account. It
    /// enters through a bank or a cash register.
    /// </summary>
    [Model("Deposits")]
    public class Deposit : Model<Deposit>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public long AccountId { get; set; }

        [Column] public long TransactionId { get; set; }

        /// <summary>
        /// The movement that opened the deposit on its account.
        /// </summary>
        [Column] public long MovementId { get; set; }

        [Column] public decimal InitialAmount { get; set; }

        [Column] public long? BankId { get; set; }

        [Column] public long? CashRegisterId { get; set; }

        [Column] public long? ClientId { get; set; }

        /// <summary>
        /// The name typed for a walk-in client; null when ClientId is set.
        /// </summary>
        [Column] public string? ClientName { get; set; }

        [Column] public string? Reference { get; set; }

        [Column] public long? SaleId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// The account balance negated; money is available while it is above zero.
        /// </summary>
        public decimal AvailableAmount => -Account.BalanceAmount;

        public Account Account => GetRelated(AccountRelation);

        public Transaction Transaction => GetRelated(TransactionRelation);

        public Movement Movement => GetRelated(MovementRelation);

        public Client? Client => GetRelated(ClientRelation);

        public Bank? Bank => GetRelated(BankRelation);

        public CashRegister? CashRegister => GetRelated(CashRegisterRelation);

        [Relation]
        public BelongsTo<Account> AccountRelation()
        {
            return BelongsTo<Account>("AccountId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Transaction> TransactionRelation()
        {
            return BelongsTo<Transaction>("TransactionId");
        }

        [Relation]
        public BelongsTo<Movement> MovementRelation()
        {
            return BelongsTo<Movement>("MovementId");
        }

        [Relation]
        public BelongsTo<Client> ClientRelation()
        {
            return BelongsTo<Client>("ClientId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Bank> BankRelation()
        {
            return BelongsTo<Bank>("BankId").WithTrashed();
        }

        [Relation]
        public BelongsTo<CashRegister> CashRegisterRelation()
        {
            return BelongsTo<CashRegister>("CashRegisterId").WithTrashed();
        }
    }
}
