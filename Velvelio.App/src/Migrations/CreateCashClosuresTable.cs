/*
 * Creates the CashClosures table in Up and drops it in Down. Each closure records who closed which
 * register at which workstation, the period it covers, the starting and ending cash, and the
 * amount to open with next time.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    class CreateCashClosuresTable : Migration
    {
        public override string Name => "2021_06_23_095700_CreateCashClosuresTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("CashClosures", (table) =>
            {
                table.Id("Id");
                table.ForeignId("CashRegisterId")
                    .Constrained();

                table.ForeignId("UserId")
                    .Constrained();

                table.ForeignId("WorkstationId")
                    .Constrained();

                // Nullable, so a closure does not need a transaction here. When one is set, it
                // must be an existing row in Transactions.
                table.ForeignId("DifferenceTransactionId")
                    .Nullable()
                    .Constrained("Transactions");

                // StartingDate and EndingDate are both indexed, which helps queries that look up
                // closures by date range.
                table.DateTime("StartingDate").Index();
                table.DateTime("EndingDate").Index();
                // All three cash amounts use DECIMAL(13, 2), up to 11 whole digits with 2
                // decimals, and none of them is nullable.
                table.Decimal("StartingCashAmount", 13, 2);
                table.Decimal("EndingCashAmount", 13, 2);
                // It can be different from Starting cash amount, because every x closures we
                // should reset the opening amount and keep the rest as profit, for example.
                table.Decimal("NextOpeningCashAmount", 13, 2);
                table.Text("Notes")
                    .Nullable();

                table.DateTime("CreatedAt");
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("CashClosures");
        }
    }
}
