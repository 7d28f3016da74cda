/*
 * Migration that creates the SalePayments table and drops it on rollback. Each payment belongs to
 * a sale and a movement, has an amount and a small integer type, and may reference a payment
 * method or a deposit. No timestamps are kept.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using System;

namespace Velvelio.App.Migrations
{
    internal class CreateSalePaymentsTable : Migration
    {
        public override string Name => "2022_06_29_100000_CreateSalePaymentsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("SalePayments", table =>
            {
                table.Id();

                table.ForeignId("SaleId").Constrained();

                table.ForeignId("MovementId").Constrained();

                table.ForeignId("PaymentMethodId")
                    .Nullable()
                    .Constrained();

                table.ForeignId("DepositId")
                    .Nullable()
                    .Constrained();

                table.Decimal("Amount");

                table.TinyInteger("Type");
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("SalePayments");
        }
    }
}
