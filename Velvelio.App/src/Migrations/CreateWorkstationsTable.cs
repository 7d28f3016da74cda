/*
 * Creates the Workstations table in Up and drops it in Down. Each workstation stores a name, a
 * host name and a device id, all required.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateWorkstationsTable : Migration
    {
        public override string Name => "2021_04_16_110900_CreateWorkstationsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Workstations", table =>
            {
                table.Id("Id");
                table.String("Name");
                table.String("HostName");
                // Workstation.FindDeviceId looks up rows by this column, but the migration does
                // not index it or make it unique.
                table.String("DeviceId");
                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Workstations");
        }
    }
}
