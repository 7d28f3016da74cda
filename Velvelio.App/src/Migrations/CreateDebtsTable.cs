/*
 * Migration that creates the Debts table and drops it on rollback. Each debt row links to an
 * account, a transaction and a movement and stores its initial amount. Client, client name,
 * reference and sale are optional.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using System;

namespace Velvelio.App.Migrations
{
    internal class CreateDebtsTable : Migration
    {
        /// <summary>
        /// This name fixes where the migration falls when the provider sorts migrations by name.
        /// </summary>
        public override string Name => "2022_07_03_122000_CreateDebtsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Debts", table =>
            {
                table.Id();

                table.ForeignId("AccountId").Constrained();

                table.ForeignId("TransactionId")
                    .Constrained();

                table.ForeignId("MovementId")
                    .Constrained();

                table.Decimal("InitialAmount");

                table.ForeignId("ClientId")
                    .Nullable()
                    .Constrained();

                table.String("ClientName")
                    .Nullable();

                table.String("Reference")
                    .Nullable();

                table.ForeignId("SaleId")
                    .Nullable()
                    .Constrained();

                table.Timestamps();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Debts");
        }
    }
}
