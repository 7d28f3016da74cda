/*
 * Creates the Movements table in Up and drops it in Down. Each movement belongs to one
 * transaction, posts an amount to one account, and is numbered within its transaction.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    class CreateMovementsTable : Migration
    {
        public override string Name => "2021_04_16_110940_CreateMovementsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Movements", (table) =>
            {
                table.Id("Id");

                // An unsigned tiny integer holds values from 0 to 255, which caps how many
                // distinct numbers one transaction can use.
                table.UnsignedTinyInteger("MovementNumber");

                table.ForeignId("TransactionId")
                    .Constrained();
                
                table.ForeignId("AccountId")
                    .Constrained();

                table.Decimal("Amount", 13, 2);

                // Movement numbers must be unique within a transaction. For example, if
                // transaction 7 already has movements 1 and 2, a second movement 1 for transaction
                // 7 is rejected.
                table.Unique(new[] { "TransactionId", "MovementNumber" });
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Movements");
        }
    }
}
