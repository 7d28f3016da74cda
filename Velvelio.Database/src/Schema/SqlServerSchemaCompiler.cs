/*
 * Turns schema operations into SQL Server T-SQL by overriding SchemaCompiler hooks. Existence
 * checks come back as parameterized SqlResult objects, while DDL, transaction and constraint
 * statements are returned as plain strings. Names pass through the inherited wrapping helpers, and
 * ColumnTypeMap turns the type keys that TableBlueprint records into native types. Two drop
 * operations build multi-statement batches: they look a constraint name up on the server and then
 * run the ALTER TABLE through EXEC, because that name is not passed in.
 */
using System;
using System.Collections.Generic;
using SqlKata;

namespace Velvelio.Database.Schema
{
    public class SqlServerSchemaCompiler : SchemaCompiler
    {
        public override SqlResult CompileDatabaseExists(string database)
        {
            // sysdatabases holds one row per database, so the count is 1 when the name exists and
            // 0 otherwise; the name is bound through the ? placeholder rather than concatenated.
            var sql = "select count(*) from sysdatabases where name = ?";

            return PrepareResult(sql, new List<object>(){ database });
        }

        public override SqlResult CompileTableExists(string databaseName, string tableName)
        {
            // Without a database name the lookup runs in the current database; with one, the
            // wrapped name prefixes dbo.sysobjects so another database can be checked, and type
            // 'U' limits the count to user tables.
            var sql = String.IsNullOrEmpty(databaseName)
                ? "select count(*) from sysobjects where type = 'U' and name = ?"
                : "select count(*) from " + Wrap(databaseName) + ".dbo.sysobjects where type = 'U' and name = ?";

            return PrepareResult(sql, new List<object>(){ tableName });
        }

        protected override string CompileIndex(TableBlueprint blueprint, IndexDefinition index)
        {
            // A primary key is added as a named constraint through ALTER TABLE, whereas plain and
            // unique indexes are standalone CREATE INDEX statements; any other IndexType value
            // throws.
            switch (index.Type)
            {
                case IndexType.Primary :
                    return "ALTER TABLE " + WrapTable(blueprint.Table) + " ADD CONSTRAINT " + Wrap(index.Name) + " PRIMARY KEY (" +
                           Columnize(index.Columns) + ")";
                case IndexType.Index :
                    return "CREATE INDEX " + Wrap(index.Name) + " ON " + WrapTable(blueprint.Table) + " (" +
                           Columnize(index.Columns) + ")";
                case IndexType.Unique :
                    return "CREATE UNIQUE INDEX " + Wrap(index.Name) + " ON " + WrapTable(blueprint.Table) + " (" +
                           Columnize(index.Columns) + ")";
                default:
                    throw new Exception("Invalid Index type");
            }
        }

        protected override IEnumerable<string> GetColumnModifiers(ColumnDefinition column)
        {
            // Autoincrement columns get the identity and primary-key keywords ahead of the
            // nullability keyword, so Id() from TableBlueprint yields IDENTITY PRIMARY KEY
            // followed by NULL or NOT NULL.
            if (column.IsAutoincrement)
            {
                yield return "IDENTITY PRIMARY KEY";
            }

            yield return column.IsNullable ? "NULL" : "NOT NULL";

        }

        public override string CompileBeginTransaction()
        {
            return "BEGIN TRANSACTION;";
        }

        public override string CompileCommitTransaction()
        {
            // The @@TRANCOUNT guard turns commit and rollback into no-ops when no transaction is
            // open, instead of raising an error.
            return "IF @@TRANCOUNT > 0 COMMIT;";
        }

        public override string CompileRollbackTransaction()
        {
            return "IF @@TRANCOUNT > 0 ROLLBACK;";
        }

        public override string CompileRenameTable(string oldTableName, string newTableName)
        {
            return "sp_rename " + WrapTable(oldTableName) + ", " + WrapTable(newTableName);
        }

        protected override string CompileChangeColumn(TableBlueprint blueprint, ColumnDefinition column)
        {
            // SQL Server's ALTER COLUMN restates the column's type and nullability, which is why
            // the complete CompileColumn output is appended.
            return "ALTER TABLE "  +  WrapTable(blueprint.Table) + " ALTER COLUMN " + CompileColumn(column);
        }

        public override string CompileDropIndex(string tableName, string indexName)
        {
            return "DROP INDEX " + WrapTable(tableName) + "." + WrapColumn(indexName);
        }

        public override string CompileDropColumn(string tableName, string columnName)
        {
            return "ALTER TABLE "    + WrapTable(tableName) + " DROP COLUMN " + WrapColumn(columnName);
        }

        public override string CompileDropForeign(string tableName, string indexName)
        {
            return "ALTER TABLE " + WrapTable(tableName) + " DROP CONSTRAINT " + WrapColumn(indexName);
        }

        public override string CompileDropDefault(string tableName, string columnName)
        {
            // Defaults are named constraints here, so the name is looked up and dropped with dynamic SQL.
            var quotedTable = tableName?.Replace("'", "''");
            // Both names, and the wrapped table name on the next line, end up inside single-quoted
            // literals, so each quote is doubled; a column O'Brien becomes O''Brien.
            var quotedColumn = columnName?.Replace("'", "''");
            var wrappedTable = WrapTable(tableName).Replace("'", "''");
            // If the column has no default, @DF_NAME stays NULL and, under the default
            // CONCAT_NULL_YIELDS_NULL setting, so does @SQL, so the IF skips EXEC and the batch
            // finishes without dropping anything.
            return "DECLARE @DF_NAME NVARCHAR(255);\n" +
                   "DECLARE @SQL NVARCHAR(4000);\n" +
                   "SELECT @DF_NAME = d.name FROM sys.default_constraints d INNER JOIN sys.columns c ON c.object_id = d.parent_object_id AND c.column_id = d.parent_column_id WHERE d.parent_object_id = OBJECT_ID('" + quotedTable + "') AND c.name = '" + quotedColumn + "';\n" +
                   "SET @SQL = N'ALTER TABLE " + wrappedTable + " DROP CONSTRAINT ' + QUOTENAME(@DF_NAME);\n" +
                   "IF @SQL IS NOT NULL EXEC(@SQL);";
        }

        public override string CompileDropUnique(string tableName, string indexName)
        {
            return "ALTER TABLE "  + WrapTable(tableName) + " DROP CONSTRAINT " + WrapColumn(indexName);
        }

        public override string CompileDropPrimary(string tableName, string indexName)
        {
            // A blank or whitespace name, such as the empty default of TableBlueprint.DropPrimary,
            // switches to a batch that finds the primary key's name on the server.
            if(String.IsNullOrWhiteSpace(indexName))
            {
                return this.CompileDropPrimaryWithUnknownIndexName(tableName);
            }
            return "ALTER TABLE " + WrapTable(tableName) + " DROP CONSTRAINT " + WrapColumn(indexName);
        }
        private string CompileDropPrimaryWithUnknownIndexName(string tableName)
        {
            // quotedName sits in the OBJECT_ID string literal and only needs doubled quotes;
            // bracketedName sits between [ and ] inside the @SQL literal, so a ] is doubled too,
            // turning a]b into [a]]b].
            var quotedName = tableName?.Replace("'", "''");
            var bracketedName = tableName?.Replace("]", "]]").Replace("'", "''");
            // The key is found as the sysobjects row of xtype 'PK' whose parent is the table, and
            // its name replaces the |ConstraintName| marker in @SQL before EXEC runs the ALTER
            // TABLE.
            return @"DECLARE @PK_NAME VARCHAR(255);
            DECLARE @SQL VARCHAR(4000)
            SET @PK_NAME = (SELECT name FROM sysobjects WHERE xtype = 'PK' AND parent_obj = OBJECT_ID('" + quotedName + "'));" + @"
            SET @SQL = 'ALTER TABLE [" + bracketedName + "] DROP CONSTRAINT |ConstraintName|';" + 
            @"
            SET @SQL = REPLACE(@SQL, '|ConstraintName|', @PK_NAME);
            EXEC(@SQL);";
        }

        public override string CompileDisableForeignKeyConstraints()
        {
            // sp_msforeachtable runs the command once per user table with ? replaced by that
            // table's name, so NOCHECK CONSTRAINT all suspends foreign-key and check constraints
            // everywhere.
            return "EXEC sp_msforeachtable \"ALTER TABLE ? NOCHECK CONSTRAINT all\";";
        }

        public override string CompileEnableForeignKeyConstraints()
        {
            // WITH CHECK CHECK re-enables the constraints and validates existing rows, so this
            // fails if data written while they were off violates them; @command1 prints each table
            // name first.
            return "EXEC sp_msforeachtable @command1=\"print '?'\", @command2 =\"ALTER TABLE ? WITH CHECK CHECK CONSTRAINT all\";";
        }
        
        
        
        public override string EngineCode { get; } = "sqlsrv";
        protected override string OpeningIdentifier { get; set; } = "[";
        protected override string ClosingIdentifier { get; set; } = "]";

        /// <summary>
        /// Keys match the type strings TableBlueprint passes to AddColumn; char and string lengths
        /// come from LengthValue, so String("Name") at the default length becomes NVARCHAR(255),
        /// and decimal with defaults 8 and 2 becomes DECIMAL(8,2).
        /// </summary>
        protected override Dictionary<string, TypeMapFunc> ColumnTypeMap { get; } = new Dictionary<string, TypeMapFunc>()
        {
            {"char", c => "NCHAR(" + c.LengthValue + ")"},
            {"string", c => "NVARCHAR(" + c.LengthValue + ")"},
            {"tinyText", c => "NVARCHAR(255)"},
            {"text", c => "NVARCHAR(MAX)"}, 
            {"mediumText", c => "NVARCHAR(MAX)"},
            {"longText", c => "NVARCHAR(MAX)"},

            {"bigInteger", c => "BIGINT"},
            {"mediumInteger", c => "INT"},
            {"integer", c => "INT"},
            {"smallInteger", c => "SMALLINT"},
            {"tinyInteger", c => "TINYINT"},
            
            {"float", c => "FLOAT"}, 
            {"double", c => "FLOAT"}, 
            {"decimal", c => "DECIMAL(" + c.LengthValue + "," + c.DecimalPlaces + ")"},
            
            {"boolean", c => "BIT"},

            {"date", c => "DATE"},
            {"dateTime", c => "DATETIME"},
            
        };
    }
}
