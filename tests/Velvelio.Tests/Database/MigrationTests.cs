/*
 * Checks on each engine that Migrated, from DatabaseTest, leaves the CreateLibraryTables tables in
 * place, that a second Run of the same migration raises nothing, and that Rollback drops the
 * tables again.
 */
using Velvelio.Database.Migrations;
using Xunit;

namespace Velvelio.Tests.Database
{
    public class MigrationTests : DatabaseTest
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Run_CreatesTablesOnce_AndRollbackDropsThem(string engine)
        {
            using var db = Migrated(engine);
            var schema = db.Factory.Schema();

            Assert.True(schema.HasTable("Authors"));
            Assert.True(schema.HasTable("Books"));

            // A second run finds the migration already logged and creates nothing again.
            new Migrator().Run(new Migration[] { new CreateLibraryTables() });

            // Rollback runs the migration's Down step.
            new Migrator().Rollback(new Migration[] { new CreateLibraryTables() });
            Assert.False(schema.HasTable("Authors"));
        }
    }
}
