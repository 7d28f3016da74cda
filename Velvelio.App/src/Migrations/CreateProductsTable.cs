/*
 * Creates the Products table in Up and drops it in Down. Each product references a supplier and
 * has an optional stock count.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateProductsTable : Migration
    {
        public override string Name => "2021_04_16_122500_CreateProductsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Products", (table) =>
            {
                table.Id("Id");
                table.String("Name");
                // Stock is nullable, so a product can be stored without any stock figure at all.
                table.Integer("Stock")
                    .Nullable();

                // The supplier reference is required and must point at an existing supplier row.
                table.ForeignId("SupplierId")
                    .Constrained();

                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Products");
        }
    }
}
