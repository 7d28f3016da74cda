/*
 * Creates the Banks table in Up and drops it in Down. Each bank row is tied to one account through
 * AccountId, and it can be soft-deleted.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateBanksTable : Migration
    {
        public override string Name => "2021_04_16_121800_CreateBanksTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Banks", (table) =>
            {
                table.Id("Id");
                // Cbu and Notes are nullable, so a bank can be stored with only its name and its
                // account.
                table.String("Cbu").Nullable();
                table.String("Name");
                table.String("Notes").Nullable();

                // The foreign key requires each bank to reference an existing account row.
                table.ForeignId("AccountId")
                    .Constrained();

                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Banks");
        }
    }
}
