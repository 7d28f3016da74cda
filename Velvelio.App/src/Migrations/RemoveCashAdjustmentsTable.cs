/*
 * Migration that drops the CashAdjustments table if it exists and raises the minimum client
 * version. Rollback does nothing, so the table is not restored.
 */
using Velvelio.App.Models;
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations;

internal class RemoveCashAdjustmentsTable : Migration
{
    public override string Name => "2023_08_30_000000_RemoveCashAdjustmentsTable";

    public override void Up(SchemaQuery schema)
    {
        schema.DropIfExists("CashAdjustments");

        SharedValue.UpdateClientMinVersion("6.0.0");
    }

    public override void Down(SchemaQuery schema)
    {
    }
}
