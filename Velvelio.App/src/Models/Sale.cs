/*
 * Maps a row of the Sales table and the links that leave it. Each foreign-key column has a
 * relation method, and each read-only property resolves that relation through GetRelated or
 * GetManyRelated. Nullable key columns give nullable properties, while CashRegister and
 * Transaction are expected on every sale. Lines and payments are not stored on the sale row: they
 * point to it through their own SaleId column and are read back as lists.
 */
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A sale ("trámite") made at a cash register, with its lines, payments and the transaction
    /// that books them. Written through SaleBuilder; an edit voids it and records a new sale that
    /// points back through EditedSaleId.
    /// </summary>
    [Model("Sales")]
    public class Sale : Model<Sale>
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string? Reference { get; set; }

        [Column] public bool IsNewVehicle { get; set; }

        [Column] public long? ClientId { get; set; }

        /// <summary>
        /// The name typed for a walk-in client; null when ClientId is set.
        /// </summary>
        [Column] public string? ClientName { get; set; }

        [Column] public long? CompetenceId { get; set; }

        [Column] public long? OperationKindId { get; set; }

        [Column] public long CashRegisterId { get; set; }

        /// <summary>
        /// Required: the ledger entry of this sale. Transaction.SaleRelation follows this same
        /// column back from the transaction side.
        /// </summary>
        [Column] public long TransactionId { get; set; }

        /// <summary>
        /// Set only on the replacement sale. The voided sale keeps no link forward, so finding a
        /// sale's replacement means searching for its id in this column.
        /// </summary>
        [Column] public long? EditedSaleId { get; set; }

        [Column] public decimal CashReceivedAmount { get; set; }

        [Column] public decimal CashChangeGivenAmount { get; set; }

        [Column] public decimal Amount { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        public Client? Client => GetRelated(ClientRelation);

        public Competence? Competence => GetRelated(CompetenceRelation);

        public OperationKind? OperationKind => GetRelated(OperationKindRelation);

        public CashRegister CashRegister => GetRelated(CashRegisterRelation);

        public Transaction Transaction => GetRelated(TransactionRelation);

        public Sale? EditedSale => GetRelated(EditedSaleRelation);

        public IList<SaleLine> SaleLines => GetManyRelated(SaleLinesRelation);

        public IList<SalePayment> SalePayments => GetManyRelated(SalePaymentsRelation);

        /// <summary>
        /// WithTrashed here and on the next three links lets a sale still show a client,
        /// competence, operation kind or cash register that was soft-deleted later.
        /// </summary>
        [Relation]
        public BelongsTo<Client> ClientRelation()
        {
            return BelongsTo<Client>("ClientId").WithTrashed();
        }

        [Relation]
        public BelongsTo<Competence> CompetenceRelation()
        {
            return BelongsTo<Competence>("CompetenceId").WithTrashed();
        }

        [Relation]
        public BelongsTo<OperationKind> OperationKindRelation()
        {
            return BelongsTo<OperationKind>("OperationKindId").WithTrashed();
        }

        [Relation]
        public BelongsTo<CashRegister> CashRegisterRelation()
        {
            return BelongsTo<CashRegister>("CashRegisterId").WithTrashed();
        }

        /// <summary>
        /// No WithTrashed here or on EditedSaleRelation, because neither target model has a
        /// deletion column.
        /// </summary>
        [Relation]
        public BelongsTo<Transaction> TransactionRelation()
        {
            return BelongsTo<Transaction>("TransactionId");
        }

        [Relation]
        public BelongsTo<Sale> EditedSaleRelation()
        {
            return BelongsTo<Sale>("EditedSaleId");
        }

        /// <summary>
        /// Both lists are found by the SaleId column on the child tables, not by any column of this
        /// row.
        /// </summary>
        [Relation]
        public HasMany<SaleLine> SaleLinesRelation()
        {
            return HasMany<SaleLine>("SaleId");
        }

        [Relation]
        public HasMany<SalePayment> SalePaymentsRelation()
        {
            return HasMany<SalePayment>("SaleId");
        }
    }
}
