/*
 * Migration that creates the Expenses table; rollback drops it. Each expense has a name and a
 * required account, plus optional code and notes, timestamps and a soft-delete column.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using System;
using System.Data.Common;

namespace Velvelio.App.Migrations
{
    internal class CreateExpensesTable : Migration
    {
        public override string Name => "2022_08_15_170000_CreateExpensesTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Expenses", table =>
            {
                table.Id();
                table.String("Name");
                table.ForeignId("AccountId").Constrained();
                table.String("Code").Nullable();
                table.Text("Notes").Nullable();
                table.Timestamps();
                // Rows are marked deleted through this column instead of being removed.
                table.SoftDeletes("DeletedAt");
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Expenses");
        }
    }
}
