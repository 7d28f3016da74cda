/*
 * Creates the PaymentMethods table in Up and drops it in Down. Each payment method references two
 * accounts: a main account and an account for fees.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    class CreatePaymentMethodsTable : Migration
    {
        public override string Name => "2021_04_16_121600_CreatePaymentMethodsTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("PaymentMethods", (table) =>
            {
                table.Id("Id");
                table.String("Name");
                // The main account column's name carries no table name, while FeesAccountId names
                // Accounts explicitly. Both columns end up referencing the same table.
                table.ForeignId("AccountId")
                    .Constrained();

                table.ForeignId("FeesAccountId")
                    .Constrained("Accounts");

                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("PaymentMethods");
        }
    }
}
