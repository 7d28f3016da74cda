using Velvelio.App.Models;
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    internal class RemoveSettlementsTables : Migration
    {
        public override string Name => "2023_10_19_113000_RemoveSettlementsTables";

        /// <summary>
        /// Both drops tolerate missing tables, so this also runs on databases that never had them.
        /// </summary>
        public override void Up(SchemaQuery schema)
        {
            // Remove entity tables
            schema.DropIfExists("PaymentmethodSettlements");
            schema.DropIfExists("SupplierSettlements");

            // To avoid the use of versions that does not support the removal of these tables
            SharedValue.UpdateClientMinVersion("6.0.0");
        }

        public override void Down(SchemaQuery schema)
        {
            // Irreversible. There is no going back from deleting a table.
        }
    }
}
