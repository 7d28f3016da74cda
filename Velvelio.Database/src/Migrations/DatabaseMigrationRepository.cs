/*
 * Keeps a log of applied migrations in the Migrations table on the connection returned by
 * DB.Connection(), with one row per migration name and its batch number. Each read or write builds
 * a fresh SqlKata query through Query(), so a subclass can change the table by overriding
 * TableName or Query. CreateRepository must run before the other calls, because they assume the
 * table exists.
 */
using Velvelio.Database.Schema;
using SqlKata.Execution;
using System;
using System.Collections.Generic;
using System.Linq;
using static Velvelio.Database.Schema.TableBlueprint;

namespace Velvelio.Database.Migrations
{
    public class DatabaseMigrationRepository : IMigrationRepository
    {
        protected virtual SqlKata.Query Query()
        {
            return DB.Connection()
                .Query(TableName);
        }

        /// <summary>
        /// Removes every row whose migration column matches the name, so duplicate log entries for
        /// one name are removed together.
        /// </summary>
        public virtual void Delete(Migration migration)
        {
            Query()
                .Where("migration", migration.Name)
                .Delete();
        }

        public virtual string[] GetRan()
        {
            // Sorted by batch first, then alphabetically by name within each batch.
            var rows = Query().OrderBy("batch").OrderBy("migration").Get<MigrationRow>();
            return GetNames(rows);
        }

        public virtual string[] GetLast()
        {
            // Only the highest batch is returned, with names in reverse alphabetical order.
            var rows = Query()
                .Where("batch", GetLastBatchNumber())
                .OrderByDesc("migration")
                .Get<MigrationRow>();

            return GetNames(rows);
        }

        protected virtual string[] GetNames(IEnumerable<MigrationRow> rows)
        {
            return rows
                .Select(row => row.Migration)
                .ToArray();
        }

        public virtual int GetNextBatchNumber()
        {
            // Example: if the highest logged batch is 3, this returns 4.
            return GetLastBatchNumber() + 1;
        }

        public virtual int GetLastBatchNumber()
        {
            return Query().Max<int>("batch");
        }

        public virtual void Log(Migration migration, int batchNumber)
        {
            Query().Insert(new Dictionary<string, object>
            {
                ["migration"] = migration.Name,
                ["batch"] = batchNumber
            });
        }

        protected virtual string TableName => "Migrations";

        public virtual void CreateRepository()
        {
            DB.Connection().Schema().Create(TableName, (TableBlueprint table) =>
            {
                table.IntegerIncrements("Id");
                table.String("Migration");
                table.Integer("Batch");
            });
        }

        public virtual bool RepositoryExists()
        {
            return DB.Connection().Schema().HasTable(TableName);
        }

        protected class MigrationRow
        {
            public string Migration { get; }
            public string Batch { get; }
        }
    }
}
