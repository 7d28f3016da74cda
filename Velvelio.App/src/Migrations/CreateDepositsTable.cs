/*
 * Migration that creates the Deposits table and drops it on rollback. A deposit row links to an
 * account, a transaction and a movement and stores its initial amount. Bank, cash register,
 * client, client name, reference and sale are all optional, so a deposit may point at either a
 * bank or a cash register.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using System;

namespace Velvelio.App.Migrations
{
    internal class CreateDepositsTable : Migration
    {
        /// <summary>
        /// This name sets the migration's place in the provider's sort by name.
        /// </summary>
        public override string Name => "2022_06_29_092300_CreateDepositsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Deposits", table =>
            {
                table.Id();

                table.ForeignId("AccountId").Constrained();

                table.ForeignId("TransactionId")
                    .Constrained();

                table.ForeignId("MovementId")
                    .Constrained();

                table.Decimal("InitialAmount");

                table.ForeignId("BankId")
                    .Nullable()
                    .Constrained();

                table.ForeignId("CashRegisterId")
                    .Nullable()
                    .Constrained();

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
            schema.Drop("Deposits");
        }
    }
}
