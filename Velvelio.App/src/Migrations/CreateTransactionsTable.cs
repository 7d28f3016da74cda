/*
 * Creates the Transactions table in Up and drops it in Down. Each transaction stores a type, an
 * amount, the user and workstation that made it, a date, and an optional link to another
 * transaction.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    class CreateTransactionsTable : Migration
    {
        public override string Name => "2021_04_16_110930_CreateTransactionsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Transactions", (table) =>
            {
                table.Id("Id");
                table.String("Description")
                    .Nullable();

                table.String("Notes")
                    .Nullable();

                table.ForeignId("WorkstationId")
                    .Constrained();

                table.ForeignId("UserId")
                    .Constrained();

                // This is a nullable reference from Transactions to itself. When set, it must hold
                // the Id of another existing transaction row.
                table.ForeignId("VoidedByTransactionId")
                    .Nullable()
                    .Constrained("Transactions");

                // Type is a signed tiny integer and, unlike the dates below, is not indexed.
                table.TinyInteger("Type");

                table.Decimal("Amount", 13, 2);

                // TransactionDate and CreatedAt are indexed separately, so a query can filter on
                // either one and use an index.
                table
                    .DateTime("TransactionDate")
                    .Index();

                table
                    .DateTime("CreatedAt")
                    .Index();


            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Transactions");
        }
    }
}
