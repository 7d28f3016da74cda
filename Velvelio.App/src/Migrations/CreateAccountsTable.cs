/*
 * Defines a migration that creates the Accounts table in Up and drops it in Down. Running Down
 * after Up removes the table together with every account row it holds.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateAccountsTable : Migration
    {
        public override string Name => "2021_04_15_110000_CreateAccountsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Accounts", table =>
            {
                table.Id("Id");
                table.String("Name");

                // Type is indexed, which lets queries that filter accounts by type use the index
                // instead of scanning the table.
                table.TinyInteger("Type")
                    .Index();

                // DECIMAL(13, 2) stores up to 11 digits before the point and 2 after it. The
                // default of 0 means a new account starts with a zero balance.
                table.Decimal("BalanceAmount", 13, 2)
                    .Default(0);

                table.String("Code")
                    .Nullable();

                table.Text("Notes")
                    .Nullable();

                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Accounts");
        }
    }
}
