/*
 * Turns a table blueprint into an ordered series of SQL schema statements. Engine subclasses
 * supply the engine-specific pieces through the abstract members and may override the quoting
 * strings and the type map. Compile walks CompileCore lazily and wraps each raw string in a
 * SqlResult through PrepareResult. CompileCore yields create or alter statements, then indices,
 * foreign keys and drop commands, leaving out nulls. Identifiers are quoted by WrapValue, and
 * column types come from ColumnTypeMap, keyed by each column's Type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SqlKata;

namespace Velvelio.Database.Schema
{
    public abstract class SchemaCompiler
    {
        /// <summary>
        /// Appears in the error CompileColumn throws for an unmapped column type.
        /// </summary>
        public virtual string EngineCode { get; } = "generic";
        /// <summary>
        /// WrapValue puts the opening string before a name and the closing string after it; inside
        /// the name, each occurrence of the closing string is doubled.
        /// </summary>
        protected virtual string OpeningIdentifier { get; set; } = "\"";
        protected virtual string ClosingIdentifier { get; set; } = "\"";
        protected virtual string EscapeCharacter { get; set; } = "\\";
        /// <summary>
        /// PrepareResult replaces each occurrence of this placeholder in the raw SQL with
        /// ParameterPrefix plus a running index.
        /// </summary>
        protected virtual string ParameterPlaceholder { get; set; } = "?";
        protected virtual string ParameterPrefix { get; set; } = "@p";
        public delegate string TypeMapFunc(ColumnDefinition columnDefinition);
        /// <summary>
        /// Looked up with the column's Type string as an exact key, so a type absent here makes
        /// CompileColumn throw. For "float" and "double", a column with length 8 and 2 decimal
        /// places gives "DOUBLE(8,2)"; if either value is null, the result is plain "DOUBLE".
        /// </summary>
        protected virtual Dictionary<string, TypeMapFunc> ColumnTypeMap { get; } =
          new Dictionary<string, TypeMapFunc>
          {
            {"string", (c) => $"VARCHAR({c.LengthValue})"},
            {"char",(c) => $"CHAR({c.LengthValue})"},
            {"text", (c) => "TEXT"},
            {"tinyText", (c) => "TINYTEXT"},
            {"mediumText", (c) => "MEDIUMTEXT"},
            {"longText", (c) => "LONGTEXT"},
            {"bigInteger", (c) => "BIGINT"},
            {"integer", (c) => "INT"},
            {"mediumInteger", (c) => "MEDIUMINT"},
            {"smallInteger", (c) => "SMALLINT"},
            {"tinyInteger", (c) => "TINYINT"},
            {"float", (c) => (c.LengthValue == null || c.DecimalPlaces == null)
                ? "DOUBLE"
                : $"DOUBLE({c.LengthValue},{c.DecimalPlaces})"},
            {"double", (c) => (c.LengthValue == null || c.DecimalPlaces == null)
                ? "DOUBLE"
                : $"DOUBLE({c.LengthValue},{c.DecimalPlaces})"},
            {"decimal", (c) => $"DECIMAL({c.LengthValue},{c.DecimalPlaces})"},
            {"boolean", (c) => "TINYINT(1)"},
            {"date", (c) => "DATE"},
            {"dateTime", (c) => "DATETIME"}
          };

        public abstract SqlResult CompileTableExists(string databaseName, string tableName);
        public abstract string CompileBeginTransaction();
        public abstract string CompileCommitTransaction();
        public abstract string CompileRollbackTransaction();
        public abstract SqlResult CompileDatabaseExists(string database);
        public abstract string CompileDisableForeignKeyConstraints();
        public abstract string CompileEnableForeignKeyConstraints();
        protected abstract string CompileChangeColumn(TableBlueprint blueprint, ColumnDefinition column);
        public abstract string CompileDropIndex(string tableName, string indexName);
        public abstract string CompileDropColumn(string tableName, string columnName);
        public abstract string CompileDropForeign(string tableName, string indexName);
        public abstract string CompileDropDefault(string tableName, string columnName);
        public abstract string CompileDropUnique(string tableName, string indexName);
        public abstract string CompileDropPrimary(string tableName, string indexName);
        public abstract string CompileRenameTable(string oldTableName, string newTableName);
        protected abstract IEnumerable<string> GetColumnModifiers(ColumnDefinition column);
        protected abstract string CompileIndex(TableBlueprint blueprint, IndexDefinition index);

        /// <summary>
        /// Statements are produced lazily as the caller enumerates. An unsupported type or a
        /// missing foreign key reference therefore throws mid-iteration, after the earlier
        /// statements have already been handed out.
        /// </summary>
        public IEnumerable<SqlResult> Compile(TableBlueprint blueprint)
        {
            foreach (var sql in CompileCore(blueprint))
            {
                yield return PrepareResult(sql);
            }
        }

        protected SqlResult PrepareResult(string rawSql, List<object>? bindings = null)
        {
            var bindingsDictionary = new Dictionary<string, object>();

            if (bindings != null)
            {
                foreach (var t in bindings)
                {
                    var paramName = ParameterPrefix + bindingsDictionary.Count;
                    bindingsDictionary.Add(paramName, t);
                }
            }
            return new SqlResult
            {
                RawSql = rawSql,
                NamedBindings = bindingsDictionary,
                Bindings = bindings ?? new List<object>(),
                Query = null,
                Sql = Helper.ReplaceAll(rawSql, ParameterPlaceholder, (i) => ParameterPrefix + i)
            };
        }

        /// <summary>
        /// Table statements come first, so indices and foreign keys compiled afterwards refer to
        /// columns that have already been created or added. Drop commands run last, after all
        /// additions.
        /// </summary>
        protected virtual IEnumerable<string> CompileCore(TableBlueprint blueprint)
        {
            var sql = blueprint.IsCreating
                ? CompileCreateTable(blueprint)
                : CompileAlterTable(blueprint);

            foreach (var s in sql.Where(s => s != null))
                yield return s;

            foreach (var s in CompileIndices(blueprint).Where(s => s != null))
            {
                yield return s;
            }

            foreach (var s in CompileForeignKeys(blueprint).Where(s => s != null))
                yield return s;

            foreach (var s in CompileDropCommands(blueprint).Where(s => s != null))
            {
                yield return s;
            }
        }

        /// <summary>
        /// Emits one statement per drop command, in declaration order, passing the command's name
        /// as the column or index name. A command type not listed in the switch produces no
        /// statement.
        /// </summary>
        protected IEnumerable<string> CompileDropCommands(TableBlueprint blueprint)
        {
            foreach (var column in blueprint.DropCommands)
            {
                switch (column.Type)
                {
                    case CommandType.DropColumn:
                        yield return CompileDropColumn(blueprint.Table, column.Name);
                        break;
                    case CommandType.DropIndex:
                        yield return CompileDropIndex(blueprint.Table, column.Name);
                        break;
                    case CommandType.DropForeign:
                        yield return CompileDropForeign(blueprint.Table, column.Name);
                        break;
                    case CommandType.DropPrimary:
                        yield return CompileDropPrimary(blueprint.Table, column.Name);
                        break;
                    case CommandType.DropUnique:
                        yield return CompileDropUnique(blueprint.Table, column.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Each changed column gets its own statement, and these come before the add statement. All
        /// added columns are joined into one statement. For columns a and b this gives ALTER TABLE
        /// "t" ADD &lt;a&gt; , ADD &lt;b&gt;. When there are no added columns, no ADD statement is
        /// produced.
        /// </summary>
        protected IEnumerable<string> CompileAlterTable(TableBlueprint blueprint)
        {
            foreach (var column in GetChangedColumns(blueprint))
            {
                yield return CompileChangeColumn(blueprint, column);
            }

            var columns = GetAddedColumns(blueprint).Select(CompileColumn).ToArray();

            // Stops here so that no "ALTER TABLE ... ADD" statement with an empty column list is
            // emitted.
            if (columns.Length <= 0)
                yield break;

            var columnSql = string.Join(", ADD ", columns);
            var statement = "ALTER TABLE " + WrapTable(blueprint.Table) + " ADD " + columnSql;

            yield return statement;
        }

        /// <summary>
        /// Yields exactly one CREATE statement containing every non-change column. Columns marked
        /// IsChange are left out of the create path entirely.
        /// </summary>
        protected virtual IEnumerable<string> CompileCreateTable(TableBlueprint blueprint)
        {
            var columns = GetAddedColumns(blueprint).Select(CompileColumn);
            yield return "CREATE TABLE " + WrapTable(blueprint.Table) + " (" + string.Join(", ", columns) + ")";
        }

        public virtual string CompileDropTable(string tableName)
        {
            return "DROP TABLE " + WrapTable(tableName);
        }

        public virtual string CompileTruncateTable(string tableName)
        {
            return "TRUNCATE TABLE " + WrapTable(tableName);
        }

        public virtual string CompileDropTableIfExists(string tableName)
        {
            return "DROP TABLE IF EXISTS " + WrapTable(tableName);
        }

        public virtual string CompileCreateDatabase(string databaseName)
        {
            return "CREATE DATABASE " + Wrap(databaseName);
        }

        /// <summary>
        /// GetAddedColumns and GetChangedColumns split the blueprint's columns by IsChange, so each
        /// column falls into exactly one of the two.
        /// </summary>
        protected IEnumerable<ColumnDefinition> GetAddedColumns(TableBlueprint blueprint)
        {
            return blueprint.Columns.Where(c => !c.IsChange);
        }

        protected IEnumerable<ColumnDefinition> GetChangedColumns(TableBlueprint blueprint)
        {
            return blueprint.Columns.Where(c => c.IsChange);
        }

        /// <summary>
        /// Builds "name TYPE modifiers". For example, a column named age of type "integer" with the
        /// modifier "NOT NULL" gives "\"age\" INT NOT NULL" under the default quotes. With no
        /// modifiers, the string ends in a trailing space.
        /// </summary>
        protected virtual string CompileColumn(ColumnDefinition column)
        {
            if (!ColumnTypeMap.TryGetValue(column.Type, out TypeMapFunc? columnTypeFunction))
            {
                throw new Exception($"The type {column.Type} is not supported by this engine (EngineCode: {EngineCode})");
            }

            var modifiers = string.Join(" ", GetColumnModifiers(column).ToArray());

            return WrapColumn(column.Name) + " " + columnTypeFunction(column) + " " + modifiers;
        }

        protected virtual string Wrap(string value)
        {
            return WrapValue(value);
        }

        protected virtual string WrapTable(string value)
        {
            return WrapValue(value);
        }

        protected virtual string WrapColumn(string value)
        {
            return WrapValue(value);
        }

        /// <summary>
        /// Escapes by doubling the closing string. For example, with the default quotes, my"tab
        /// becomes "my""tab", so the name cannot end the quoted identifier early.
        /// </summary>
        protected virtual string WrapValue(string value)
        {
            var open = OpeningIdentifier;
            var close = ClosingIdentifier;
            var escaped = value.Replace(close, close + close);
            return $"{open}{escaped}{close}";
        }

        /// <summary>
        /// Column-level indices are compiled first, in column order, and the blueprint's separate
        /// index list follows. An index therefore appears once for each place it is declared.
        /// </summary>
        protected virtual IEnumerable<string> CompileIndices(TableBlueprint blueprint)
        {
            foreach (var column in blueprint.Columns)
            {
                if (column.IndexDefinition != null)
                {
                    yield return CompileIndex(blueprint, column.IndexDefinition);
                }
            }

            foreach (var index in blueprint.Indices)
            {
                yield return CompileIndex(blueprint, index);
            }
        }

        /// <summary>
        /// Quotes each name with WrapColumn and joins the results with ", ". For example, ["a",
        /// "b"] becomes "a", "b" with the default quotes.
        /// </summary>
        protected virtual string Columnize(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(c => WrapColumn(c)).ToArray());
        }

        protected virtual IEnumerable<string> CompileForeignKeys(TableBlueprint blueprint)
        {
            foreach (var foreignKey in blueprint.ForeignKeys)
            {
                yield return CompileForeignKey(blueprint, foreignKey);
            }
        }

        /// <summary>
        /// Both referenced names are checked before any SQL is built, so an incomplete foreign key
        /// throws instead of producing a partial clause. The constraint name is quoted with Wrap,
        /// and the columns and tables with their own wrappers.
        /// </summary>
        protected virtual string CompileForeignKey(TableBlueprint blueprint, ForeignKeyDefinition fk)
        {
            if (fk.ReferencedTableName == null)
                throw new InvalidOperationException("The referenced table name is not defined");

            if (fk.ReferencedColumnName == null)
                throw new InvalidOperationException("The referenced column name is not defined");

            var sb = new StringBuilder();
            sb.Append("ALTER TABLE ").Append(WrapTable(blueprint.Table))
                .Append(" ADD CONSTRAINT ").Append(Wrap(fk.Name))
                .Append(" FOREIGN KEY (").Append(WrapColumn(fk.ColumnName)).Append(")")
                .Append(" REFERENCES ").Append(WrapTable(fk.ReferencedTableName))
                .Append(" (").Append(WrapColumn(fk.ReferencedColumnName)).Append(")");

            // The ON DELETE and ON UPDATE values are appended exactly as given, without quoting.
            // Each clause is emitted only when its value is not null.
            if (fk.OnDeleteValue != null)
            {
                sb.Append(" ON DELETE ").Append(fk.OnDeleteValue);
            }

            if (fk.OnUpdateValue != null)
            {
                sb.Append(" ON UPDATE ").Append(fk.OnUpdateValue);
            }

            return sb.ToString();
        }

    }
}
