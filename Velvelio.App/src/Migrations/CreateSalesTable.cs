using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

#nullable enable

namespace Velvelio.App.Migrations
{
    /// <summary>
    /// Sale details that sit beside the ledger Transaction linked by TransactionId.
    /// </summary>
    class CreateSalesTable : Migration
    {
        public override string Name => "2021_04_16_121000_CreateSalesTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Sales", (table) =>
            {
                table.Id("Id");

                // Identifier or reference given to the operation by the user.
                table.String("Reference").Nullable();

                // Required flag with no default, so every insert must supply it.
                table.Boolean("IsNewVehicle");

                table.ForeignId("ClientId")
                    .Nullable()
                    .Constrained();

                // Name of the client as it's written in the Sale creation form.
                // It can be different from the client's name, since
                // it's possible to write any name that the user wants.
                // If empty, the client's name is used.
                table.String("ClientName").Nullable();

                table.ForeignId("CompetenceId")
                    .Nullable()
                    .Constrained();

                table.ForeignId("OperationKindId")
                    .Nullable()
                    .Constrained();

                table.ForeignId("CashRegisterId")
                    .Constrained();

                // How much total money the client gave and the cashier
                // recorded through reception.
                // If it's a cash deposit, the client gave this amount.

                // If it's a bank deposit, CashReceivedAmount = 0.

                // How much money was given back to the client as change.

                // If the client gave 100$ cash, and the final amount is 80$,
                // the cashier gave back 20$ as exchange.
                // The Sale.Amount is 80 (inherits from Transaction.Amount)
                //
                // If it is a cash deposit, the user recorded a sale of -80 (which
                // is saved in the transaction model, and the movement records)
                // and the reception recorded a transaction of -100.

                // The cash received + given back is appended to the cash register
                // transaction.

                // The cash received - cash given back = Transaction.AmountFinal.
                // If it is a bank deposit, the cashier recorded a Deposit of -80 and
                // the reception recorded a deposit sale of -80 and a transaction of -80 as well.

                // We store it so we can run statistics through the cash
                // and give a report to the Administrator or Supervisor.
                table.ForeignId("TransactionId")
                    .Constrained();

                // Sometimes, after creating an operation, the user must enter a correction.
                // In that case, the transaction is marked as deleted in the Database, and the
                // new edited sale is recorded with a reference to its original operation.
                table.ForeignId("EditedSaleId")
                    .Nullable()
                    .Constrained("Sales");

                // Example: 100 received and 20 change given leave an Amount of 80. For a bank
                // deposit, CashReceivedAmount is 0.
                table.Decimal("CashReceivedAmount", 13, 2);
                table.Decimal("CashChangeGivenAmount", 13, 2);
                table.Decimal("Amount", 13, 2);

                // Sales has no SoftDeletes. Corrections create a new row that points back through
                // EditedSaleId.
                table.Timestamps();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Sales");
        }
    }
}
