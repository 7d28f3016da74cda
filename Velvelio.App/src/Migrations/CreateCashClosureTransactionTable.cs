/*
 * Creates the CashClosureMovement link table in Up and drops it in Down. Each row links one cash
 * closure to one movement, and the table has no Id column of its own.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    class CreateCashClosureTransactionTable : Migration
    {
        public override string Name => "2022_02_16_105600_CreateCashClosureMovementTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("CashClosureMovement", (table) =>
            {
                table.ForeignId("CashClosureId")
                    .Constrained();

                table.ForeignId("MovementId")
                    .Constrained();

                // The unique pair stops the same movement from being linked twice to the same
                // closure. One movement can still be linked to several different closures.
                table.Unique(new[]
                {
                    "CashClosureId",
                    "MovementId"
                });
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("CashClosureMovement");
        }
    }
}
