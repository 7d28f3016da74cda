/*
 * Migration that creates the table linking users to accounts with an integer permission level, the
 * creating user and a creation time, then raises the minimum client version. Rollback only drops
 * the table.
 */
using Velvelio.App.Models;
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;
using System;

namespace Velvelio.App.Migrations
{
    internal class CreateUserAccountPermissionTable : Migration
    {
        public override string Name => "2023_11_24_173000_CreateUserAccountPermissionTable";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("UserAccountPermissions", table =>
            {
                table.ForeignId("AccountId").Constrained();
                table.ForeignId("UserId").Constrained();
                table.Integer("PermissionLevel");
                // This foreign key names the Users table explicitly, unlike the others here.
                table.ForeignId("CreatedByUserId").Constrained("Users");
                table.DateTime("CreatedAt");
            });

            SharedValue.UpdateClientMinVersion("6.0.0");
        }

        public override void Down(SchemaQuery schema)
        {
            schema.Drop("UserAccountPermissions");
        }
    }
}
