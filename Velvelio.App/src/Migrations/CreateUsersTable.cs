/*
 * Creates the Users table in Up and drops it in Down. Each user has a name, a password column, a
 * role stored as a small integer, and an optional last-login time.
 */
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.App.Migrations
{
    class CreateUsersTable : Migration
    {
        public override string Name => "2021_04_16_100000_CreateUsersTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Users", table =>
            {
                table.Id("Id");
                table.String("Name");
                table.String("Password");

                // The User model maps this tiny integer to its UserRole property.
                table.TinyInteger("Role");

                // Nullable, so a user row can exist with no recorded login.
                table.DateTime("LastLoginAt")
                    .Nullable();

                table.Timestamps();
                table.SoftDeletes();
            });
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("Users");
        }
    }
}
