/*
 * Creates the CashAdjustments table in Up and drops it in Down. Each adjustment ties a cash
 * register to the transaction that records the adjustment.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    class CreateCashAdjustmentsTable : Migration
    {
        public override string Name => "2022_05_10_121000_CreateCashAdjustmentsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("CashAdjustments", (table) =>
            {
                table.Id("Id");
                table.ForeignId("CashRegisterId")
                    .Constrained();

                // The foreign key requires every adjustment to point at an existing transaction
                // row.
                table.ForeignId("TransactionId")
                    .Constrained();

                table.DateTime("CreatedAt");
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("CashAdjustments");
        }
    }
}
