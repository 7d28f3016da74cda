/*
 * Creates the AssignedCashRegisters table in Up and drops it in Down. Each row links a user and a
 * workstation to a cash register, and also records the user who created the assignment.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateAssignedCashRegistersTable : Migration
    {
        public override string Name => "2021_04_16_111000_CreateAssignedCashRegistersTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("AssignedCashRegisters", table =>
            {
                table.ForeignId("UserId").Constrained();
                table.ForeignId("CashRegisterId").Constrained();
                table.ForeignId("WorkstationId").Constrained();
                // This is a second reference to Users, so the creator can be a different user from
                // UserId or the same one.
                table.ForeignId("CreatedByUserId").Constrained("Users");

                table.DateTime("CreatedAt");

                // The composite key on UserId and WorkstationId allows at most one cash register
                // per user per workstation. CashRegisterId is not part of the key, so changing a
                // user's register on a workstation means replacing that row.
                table.Primary(new[]
                {
                    "UserId",
                    "WorkstationId"
                });
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("AssignedCashRegisters");
        }
    }
}
