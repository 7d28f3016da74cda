/*
 * Creates the Competences table, which holds a name plus timestamps and soft deletion, in Up and
 * drops it in Down.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateCompetencesTable : Migration
    {
        public override string Name => "2021_04_16_120300_CreateCompetencesTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Competences", table =>
            {
                table.Id("Id");
                // Name is the only data column and it is not nullable.
                table.String("Name");
                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Competences");
        }
    }
}
