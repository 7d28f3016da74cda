/*
 * Creates the CashRegisters table in Up and drops it in Down. Every register is tied to an account
 * through CashAccountId.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    internal class CreateCashRegistersTable : Migration
    {
        public override string Name => "2021_04_16_110000_CreateCashRegistersTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("CashRegisters", table =>
            {
                table.Id("Id");
                table.String("Name");
                // The column name does not match a table, so the Accounts table is named
                // explicitly as the target of this foreign key.
                table.ForeignId("CashAccountId").Constrained("Accounts");
                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("CashRegisters");
        }
    }
}
