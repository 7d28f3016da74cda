/*
 * Creates a key–value table called SharedValues and seeds it with one row in Up, and drops it in
 * Down. The insert runs after the Create call because the table has to exist before a row can be
 * written into it.
 */
using Velvelio.Database;
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using SqlKata.Execution;

namespace Velvelio.App.Migrations
{
    class CreateSharedValuesTable : Migration
    {
        public override string Name => "2021_06_24_125200_CreateSharedValuesTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("SharedValues", (table) =>
            {
                // Key is the primary key, so a second insert with the same key fails. Running this
                // Up twice without Down would fail at this seed row.
                table.String("Key").Primary();
                table.Text("Value");
            });

            // Insert the minimum client version
            DB.Connection()
                .Query("SharedValues")
                .Insert(new
                {
                    Key = "CLIENT_MIN_VERSION",
                    Value = "5.0.0",
                });
        }

        /// <summary>
        /// Dropping the table also removes the row that Up seeded.
        /// </summary>
        public override void Down(SchemaQuery schema)
        {
            schema.Drop("SharedValues");
        }
    }
}
