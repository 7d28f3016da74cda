/*
 * Migration that creates the SaleLines table and drops it on rollback. Each line belongs to a sale
 * and a movement, has a price and a small integer type, and may point at a product or a debt. No
 * timestamps are kept.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using System;

namespace Velvelio.App.Migrations
{
    internal class CreateSaleLinesTable : Migration
    {
        public override string Name => "2022_07_05_130500_CreateSaleLinesTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("SaleLines", table =>
            {
                table.Id();

                table.ForeignId("SaleId").Constrained();

                table.ForeignId("ProductId")
                    .Nullable()
                    .Constrained();

                table.ForeignId("DebtId")
                    .Nullable()
                    .Constrained();

                table.ForeignId("MovementId")
                    .Constrained();

                table.Decimal("Price");

                table.TinyInteger("Type");
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("SaleLines");
        }
    }
}
