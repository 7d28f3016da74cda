/*
 * Produces SQLite SQL for the same SchemaCompiler hooks and differs mainly in how a table is
 * created. Foreign keys and primary-key indexes are folded into the CREATE TABLE statement as
 * table constraints, while the separate foreign-key hook returns null. Type mapping collapses the
 * blueprint's types onto a few SQLite type names. Database creation and the database existence
 * check reduce to a statement that only selects 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Velvelio.Database.Schema;
using SqlKata;
using SqlKata.Compilers;
using SqlKata.Execution;

namespace Velvelio.Database.Schema
{
    public class SqliteSchemaCompiler : SchemaCompiler
    {
        public override string EngineCode { get; } = "sqlite";
        

        /// <summary>
        /// SQLite picks a column's storage affinity from the declared type name, so every integer
        /// size maps to INTEGER and text sizes and lengths collapse to TEXT. Boolean's TINYINT(1)
        /// still gets integer affinity because it contains INT.
        /// </summary>
        protected override Dictionary<string, TypeMapFunc> ColumnTypeMap { get; } = new Dictionary<string, TypeMapFunc>()
        {
            {"char", c => "TEXT"},
            {"string", c => "TEXT"},
            {"tinyText", c => "TEXT"},
            {"text", c => "TEXT"}, 
            {"mediumText", c => "TEXT"},
            {"longText", c => "TEXT"},

            {"bigInteger", c => "INTEGER"},
            {"mediumInteger", c => "INTEGER"},
            {"integer", c => "INTEGER"},
            {"smallInteger", c => "INTEGER"},
            {"tinyInteger", c => "INTEGER"},
            
            {"float", c => "FLOAT"}, 
            {"double", c => "FLOAT"}, 
            {"decimal", c => "DECIMAL(" + c.LengthValue + "," + c.DecimalPlaces + ")"},
            
            {"boolean", c => "TINYINT(1)"},

            {"date", c => "DATE"},
            {"dateTime", c => "DATETIME"},
            
        };

        protected override string OpeningIdentifier => "\"";
        protected override string ClosingIdentifier => "\"";
        
      

        protected override IEnumerable<string> CompileCreateTable(TableBlueprint blueprint)
        {
            // The query stays lazy until string.Join runs, which produces one comma-separated list
            // ordered as columns, then foreign-key clauses, then primary-key clauses. For example,
            // two columns a and b plus one foreign key give CREATE TABLE t (a ..., b ..., FOREIGN
            // KEY ...), with names wrapped.
            var columns = GetAddedColumns(blueprint).Select(this.CompileColumn);

            foreach (var fk in blueprint.ForeignKeys)
            {
                columns = columns.Append(CompileForeignKeyForCreation(blueprint, fk));
            }

            // Only Primary indexes are emitted here; plain and unique entries in Indices are not
            // part of this statement.
            var primaries = blueprint.Indices.Where(idx => idx.Type == IndexType.Primary);
            foreach (var fk in primaries)
            {
                columns = columns.Append(CompilePrimaryKeyForCreation(fk));
            }

            yield return "CREATE TABLE " + WrapTable(blueprint.Table) + " (" + string.Join(", ", columns) +  ")";
        }

        private string CompilePrimaryKeyForCreation(IndexDefinition fk)
        {
            // The index's Name is not used, so the constraint is unnamed and covers exactly the
            // listed columns.
            return "PRIMARY KEY ("+ Columnize(fk.Columns) + ")";
        }

        protected virtual string CompileForeignKeyForCreation(TableBlueprint blueprint, ForeignKeyDefinition fk)
        {
            // Both referenced parts are required, and an InvalidOperationException is thrown
            // before any SQL is built; the referencing side is a single column.
            if(fk.ReferencedTableName == null)
                throw new InvalidOperationException("The referenced table name is not defined");
            if(fk.ReferencedColumnName == null)
                throw new InvalidOperationException("The referenced column name is not defined");
            
            var sql = new StringBuilder();
            sql
                .Append("FOREIGN KEY (")
                .Append(WrapColumn(fk.ColumnName))
                .Append(") REFERENCES ")
                .Append(WrapTable(fk.ReferencedTableName))
                .Append(" (")
                .Append(WrapColumn(fk.ReferencedColumnName))
                .Append(")");
            
            
            // The ON DELETE and ON UPDATE actions are appended only when set, and they are
            // inserted verbatim rather than wrapped. For example, UserId referencing users.Id with
            // OnDeleteValue CASCADE ends in ON DELETE CASCADE.
            if (fk.OnDeleteValue != null)
            {
                sql.Append(" ON DELETE ")
                    .Append(fk.OnDeleteValue);
            }

            if (fk.OnUpdateValue != null)
            {
                sql.Append(" ON UPDATE ")
                    .Append(fk.OnUpdateValue);
            }

            return sql.ToString();
        }
        
        public override SqlResult CompileDatabaseExists(string database)
        {
            // The database argument is not read; the statement yields 1 and no bindings are
            // passed.
            return PrepareResult("SELECT 1;", null);
        }
        
        public override string CompileCreateDatabase(string databaseName)
        {
            return "SELECT 1;";
        }

        public override SqlResult CompileTableExists(string databaseName, string tableName)
        {
            // sqlite_master lists each table by name, so the count is 1 or 0; databaseName is not
            // used.
            return PrepareResult("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?;",
                new List<object>(){ tableName });
        }

        public override string CompileBeginTransaction()
        {
            return "BEGIN TRANSACTION;";
        }
        
        public override string CompileCommitTransaction()
        {
            return "COMMIT TRANSACTION;";
        }

        public override string CompileRollbackTransaction()
        {
            return "ROLLBACK TRANSACTION;";
        }

        public override string CompileDisableForeignKeyConstraints()
        {
            return "PRAGMA foreign_keys = OFF;";
        }

        public override string CompileEnableForeignKeyConstraints()
        {
            return "PRAGMA foreign_keys = ON;";
        }

        protected override string CompileChangeColumn(TableBlueprint blueprint, ColumnDefinition column)
        {
            return "ALTER TABLE " + WrapTable(blueprint.Table)
                                  + " MODIFY COLUMN " + CompileColumn(column);
        }

        public override string CompileDropIndex(string tableName, string indexName)
        {
            return "ALTER TABLE " + WrapTable(tableName) + " DROP INDEX " + WrapColumn(indexName);
        }

        public override string CompileDropColumn(string tableName, string columnName)
        {
            return "ALTER TABLE " + WrapTable(tableName) + " DROP COLUMN " + WrapColumn(columnName);
        }

        public override string CompileDropForeign(string tableName, string indexName)
        {
            return null;
        }

        protected override string CompileForeignKey(TableBlueprint blueprint, ForeignKeyDefinition fk)
        {
            // Foreign keys for this engine come from CompileForeignKeyForCreation inside
            // CompileCreateTable, and this hook returns null.
            return null;
        }

        public override string CompileDropDefault(string tableName, string columnName)
        {
            return "ALTER TABLE " + WrapTable(tableName) + " ALTER " + WrapColumn(columnName) + " DROP DEFAULT";
        }

        public override string CompileDropUnique(string tableName, string indexName)
        {
            return "ALTER TABLE " + WrapTable(tableName) + " DROP INDEX " + WrapColumn(indexName);
        }

        public override string CompileDropPrimary(string tableName, string indexName)
        {
            // The statement names no constraint, so indexName is not read.
            return "ALTER TABLE " + WrapTable(tableName) + " DROP PRIMARY KEY";
        }

        public override string CompileRenameTable(string oldTableName, string newTableName)
        {
            return "ALTER TABLE " + WrapTable(oldTableName) + " RENAME TO " + WrapTable(newTableName);
            
        }

        protected override IEnumerable<string> GetColumnModifiers(ColumnDefinition column)
        {
            // Autoincrementing integers map to INTEGER and get PRIMARY KEY here, which in SQLite
            // makes the column an alias of the rowid, filled automatically when no value is
            // inserted; Id() from TableBlueprint takes this path.
            if (column.IsAutoincrement)
            {
               yield return "PRIMARY KEY";
            }

            yield return column.IsNullable ? "NULL" : "NOT NULL";
            
        }


        protected override string CompileIndex(TableBlueprint blueprint, IndexDefinition index)
        {
            // Each IndexType is translated to the keyword handed to the three-argument overload,
            // which a subclass can override; an unknown type throws.
            switch (index.Type)
            {
                case IndexType.Primary :
                    return CompileIndex(blueprint, index, "PRIMARY KEY");
                case IndexType.Index :
                    return CompileIndex(blueprint, index, "INDEX");
                case IndexType.Unique :
                    return CompileIndex(blueprint, index, "UNIQUE INDEX");
                default:
                    throw new Exception("Invalid Index type");
            }
        }

        protected virtual string CompileIndex(TableBlueprint blueprint, IndexDefinition index, string type)
        {
            
            return null;
        }
    }
}
