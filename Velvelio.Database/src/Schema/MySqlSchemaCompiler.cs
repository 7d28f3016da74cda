/*
 * Turns schema operations into MySQL SQL. Existence checks become parameterised information_schema
 * counts, and index, rename, column and drop operations become ALTER TABLE statements with wrapped
 * names. The protected overrides supply MySQL forms of the base class's column modifier, index and
 * column change hooks. QueryFactory uses the transaction strings and EngineCode.
 */
using System;
using System.Collections.Generic;
using SqlKata;

namespace Velvelio.Database.Schema
{
    public class MySqlSchemaCompiler : SchemaCompiler
    {
        public override SqlResult CompileDatabaseExists(string database)
        {
            // PrepareResult binds the ? placeholder to database; the count is 0 when no schema has
            // that name.
            var sql =
                $"SELECT count(*) FROM information_schema.schemata WHERE schema_name = ?";
            return PrepareResult(sql, new List<object> { database });
        }

        public override SqlResult CompileTableExists(string databaseName, string tableName)
        {
            // LOWER on both sides makes the table name match case-insensitive, and the BASE TABLE
            // filter leaves views out.
            var sql =
                $"SELECT count(*) FROM information_schema.tables WHERE table_schema = ? AND LOWER(table_name) = LOWER(?) AND table_type = 'BASE TABLE'";

            return PrepareResult(sql, new List<object> { databaseName, tableName });
        }


        protected override IEnumerable<string> GetColumnModifiers(ColumnDefinition column)
        {
            if (column.IsAutoincrement)
            {
                // Autoincrement columns declare the primary key inline, so they need no separate
                // primary index; nullability is always the last modifier.
                yield return "AUTO_INCREMENT PRIMARY KEY";
            }

            yield return column.IsNullable ? "NULL" : "NOT NULL";
        }
        protected override string CompileIndex(TableBlueprint blueprint, IndexDefinition index)
        {
            switch (index.Type)
            {
                case IndexType.Primary:
                    return CompileIndex(blueprint, index, "PRIMARY KEY");
                case IndexType.Index:
                    return CompileIndex(blueprint, index, "INDEX");
                case IndexType.Unique:
                    return CompileIndex(blueprint, index, "UNIQUE");
                default:
                    // Only Primary, Index and Unique are mapped; any other value throws.
                    throw new Exception("Invalid Index type");
            }
        }

        protected virtual string CompileIndex(TableBlueprint blueprint, IndexDefinition index, string type)
        {
            // Each index becomes its own ALTER TABLE statement, so a Unique index takes the shape
            // ALTER TABLE t ADD UNIQUE name (columns).
            return $"ALTER TABLE {WrapTable(blueprint.Table)} ADD {type} {Wrap(index.Name)} ({Columnize(index.Columns)})";
        }

        public override string CompileBeginTransaction()
        {
            return "START TRANSACTION;";
        }

        public override string CompileCommitTransaction()
        {
            return "COMMIT;";
        }

        public override string CompileRollbackTransaction()
        {
            return "ROLLBACK;";
        }
        public override string CompileRenameTable(string oldTableName, string newTableName)
        {
            return $"ALTER TABLE {WrapTable(oldTableName)} RENAME TO {WrapTable(newTableName)}";
        }
        protected override string CompileChangeColumn(TableBlueprint blueprint, ColumnDefinition column)
        {
            // MODIFY COLUMN restates the whole column through CompileColumn, so a changed column
            // needs its full type and modifiers again.
            return $"ALTER TABLE {WrapTable(blueprint.Table)} MODIFY COLUMN {CompileColumn(column)}";
        }

        public override string CompileDropIndex(string tableName, string indexName)
        {
            return $"ALTER TABLE {WrapTable(tableName)} DROP INDEX {WrapColumn(indexName)}";
        }

        public override string CompileDropColumn(string tableName, string columnName)
        {
            return $"ALTER TABLE {WrapTable(tableName)} DROP COLUMN {WrapColumn(columnName)}";
        }

        public override string CompileDropForeign(string tableName, string indexName)
        {
            return $"ALTER TABLE {WrapTable(tableName)} DROP FOREIGN KEY {WrapColumn(indexName)}";
        }

        public override string CompileDropDefault(string tableName, string columnName)
        {
            return $"ALTER TABLE {WrapTable(tableName)} ALTER {WrapColumn(columnName)} DROP DEFAULT";
        }

        public override string CompileDropUnique(string tableName, string indexName)
        {
            // Unique indexes are dropped with the same DROP INDEX statement as plain ones.
            return $"ALTER TABLE {WrapTable(tableName)} DROP INDEX {WrapColumn(indexName)}";
        }

        public override string CompileDropPrimary(string tableName, string indexName)
        {
            // indexName is not used, because a MySQL table has at most one primary key and it is
            // dropped without a name.
            return $"ALTER TABLE {WrapTable(tableName)} DROP PRIMARY KEY";
        }

        public override string CompileDisableForeignKeyConstraints()
        {
            // SESSION changes the setting for this connection only, not the whole server.
            return "SET SESSION FOREIGN_KEY_CHECKS = 0;";
        }

        public override string CompileEnableForeignKeyConstraints()
        {
            // Turns foreign key checks back on for this session after
            // CompileDisableForeignKeyConstraints.
            return "SET SESSION FOREIGN_KEY_CHECKS = 1;";
        }

        /// <summary>
        /// Identifiers are quoted with backticks on both sides, with backslash as the escape
        /// character.
        /// </summary>
        protected override string OpeningIdentifier { get; set; } = "`";

        protected override string ClosingIdentifier { get; set; } = "`";

        protected override string EscapeCharacter { get; set; } = "\\";
        
        /// <summary>
        /// QueryFactory compares this code with "sqlite", so with "mysql" it sends a begin
        /// statement at every nesting level.
        /// </summary>
        public override string EngineCode { get; } = "mysql";
    }
}
