/*
 * Creates the Suppliers table in Up and drops it in Down. Each supplier is tied to an account and
 * stores a settlement period code.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateSuppliersTable : Migration
    {
        public override string Name => "2021_04_16_122300_CreateSuppliersTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Suppliers", (table) =>
            {
                table.Id("Id");
                table.String("Name");
                table.ForeignId("AccountId")
                    .Constrained("Accounts");

                // SettlementPeriod defaults to 0 when an insert leaves it out.
                table.TinyInteger("SettlementPeriod")
                    .Default(0);

                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Suppliers");
        }
    }
}
