/*
 * Creates the PaymentMethodSettlements table in Up and drops it in Down. Each settlement covers a
 * date range for one payment method, points at the transaction that records it, and records the
 * user and workstation that made it.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreatePaymentMethodSettlementsTable : Migration
    {
        public override string Name => "2021_12_16_175400_CreatePaymentMethodSettlementsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("PaymentMethodSettlements", (table) =>
            {
                table.Id("Id");

                table.ForeignId("PaymentMethodId")
                    .Constrained();

                // Both ends of the settlement period are indexed, which helps queries that look up
                // settlements by date.
                table.DateTime("StartingDate").Index();
                table.DateTime("EndingDate").Index();

                // The transaction reference is not nullable, so every settlement must have an
                // existing transaction.
                table.ForeignId("TransactionId")
                    .Constrained();

                table.ForeignId("UserId")
                    .Constrained();

                table.ForeignId("WorkstationId")
                    .Constrained();

                table.DateTime("CreatedAt");
                // The table has CreatedAt and soft deletion but no update timestamp.
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("PaymentMethodSettlements");
        }
    }
}
