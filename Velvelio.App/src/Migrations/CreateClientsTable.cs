/*
 * Creates the Clients table in Up and drops it in Down. The table holds the client's name, tax
 * details and contact fields, plus timestamps and soft deletion.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateClientsTable : Migration
    {
        public override string Name => "2021_04_16_120000_CreateClientsTable";


        public override void Up(SchemaQuery schema)
        {
            schema.Create("Clients", table =>
            {
                table.Id("Id");
                // Name is the only required client field. Every tax, address and contact column
                // below is nullable, so a client can be saved with just a name.
                table.String("Name");
                table.String("Cuit").Nullable();
                table.String("TaxRegime").Nullable();
                table.String("Address").Nullable();
                table.String("ZipCode").Nullable();
                table.String("City").Nullable();
                table.String("State").Nullable();
                table.String("Phone").Nullable();
                table.String("Fax").Nullable();
                table.String("Mobile").Nullable();
                table.String("Email").Nullable();
                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Clients");
        }
    }
}
