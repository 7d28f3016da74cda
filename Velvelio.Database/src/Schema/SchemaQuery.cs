using Dapper;
using System;
using System.Data;
using System.Linq;

namespace Velvelio.Database.Schema
{
    /// <summary>
    /// Runs compiled schema statements on the given connection. Table definitions, existence checks
    /// and database checks use the transaction, timeout and logger. The drop, truncate, rename,
    /// create database and foreign key methods run on the connection alone, without the
    /// transaction, the timeout or the logger.
    /// </summary>
    public class SchemaQuery
    {
        private IDbConnection Connection { get; }
        public IDbTransaction? Transaction { get; set; }
        public int QueryTimeout { get; set; } = 30;
        public Action<SqlKata.SqlResult> Logger { get; set; } = (SqlKata.SqlResult q) => { };
        private SchemaCompiler Compiler { get; }

        public SchemaQuery(IDbConnection connection, SchemaCompiler grammar)
        {
            Connection = connection;
            Compiler = grammar;
        }

        /// <summary>
        /// Determine if the given table exists
        /// </summary>
        /// <param name="databaseName">name of the database</param>
        /// <param name="tableName">name of the table</param>
        /// <returns>true or false</returns>
        public bool HasTable(string tableName,string databaseName = null)
        {
            // When no database name is given, the connection's current database is used.
            var sql = Compiler.CompileTableExists(databaseName ?? Connection.Database, tableName);
            Logger(sql);
            // The scalar result counts as true when it is above zero.
            return Connection.ExecuteScalar<int>(sql.Sql, sql.NamedBindings, this.Transaction, QueryTimeout) > 0;
        }

        /// <summary>
        /// Define or update the schema of a table
        /// </summary>
        /// <param name="name">name of the table</param>
        /// <param name="callback">schema definition</param>
        public void Table(string name, Action<TableBlueprint> callback)
        {
            this.Build(new TableBlueprint(name) { IsCreating = false }, callback);
        }

        /// <summary>
        /// Create a new table
        /// </summary>
        /// <param name="name">name of the table</param>
        /// <param name="callback">schema definition</param>
        public void Create(string name, Action<TableBlueprint> callback)
        {
            this.Build(new TableBlueprint(name) { IsCreating = true }, callback);
        }

        /// <summary>
        /// The callback fills the blueprint before anything is compiled. Statements run one at a
        /// time in compile order, each one logged before it is executed. If a statement fails, the
        /// remaining ones are not run, and earlier ones stay applied unless the transaction is
        /// rolled back.
        /// </summary>
        protected void Build(TableBlueprint blueprint, Action<TableBlueprint> callback)
        {
            callback(blueprint);

            foreach (var sql in Compiler.Compile(blueprint))
            {
                Logger(sql);
                Connection.Execute(sql.Sql, sql.NamedBindings, this.Transaction, QueryTimeout);
            }
        }

        /// <summary>
        /// Determine if database exists given by database name
        /// </summary>
        /// <param name="databaseName">name of the database</param>
        public bool DatabaseExists(string databaseName)
        {
            var sql = Compiler.CompileDatabaseExists(databaseName);
            Logger(sql);
            return Connection.ExecuteScalar<int>(sql.Sql, sql.NamedBindings, this.Transaction, QueryTimeout) > 0;
        }

        /// <summary>
        /// Drop a table from the schema.
        /// </summary>
        /// <param name="tableName">name of the table to drop</param>
        public void Drop(string tableName)
        {
            Connection.Execute(Compiler.CompileDropTable(tableName));
        }

        /// <summary>
        /// Drop a table from the schema it (table) exists. 
        /// </summary>
        /// <param name="tableName">name of the table to drop</param>
        public void DropIfExists(string tableName)
        {
            Connection.Execute(Compiler.CompileDropTableIfExists(tableName));
        }

        /// <summary>
        /// Truncate a table from the schema.
        /// </summary>
        /// <param name="tableName">name of the table to truncate</param>
        public void Truncate(string tableName)
        {
            Connection.Execute(Compiler.CompileTruncateTable(tableName));
        }

        public void CreateDatabase(string databaseName)
        {
            Connection.Execute(Compiler.CompileCreateDatabase(databaseName));
        }

        /// <summary>
        /// Rename a table on the schema.
        /// </summary>
        /// <param name="oldTableName">current table name</param>
        /// <param name="newTableName">new table name</param>
        public void Rename(string oldTableName, string newTableName)
        {
            Connection.Execute(Compiler.CompileRenameTable(oldTableName, newTableName));
        }

        public void EnableForeignKeyConstraints()
        {
            this.Connection.Execute(Compiler.CompileEnableForeignKeyConstraints());
        }

        public void DisableForeignKeyConstraints()
        {
            this.Connection.Execute(Compiler.CompileDisableForeignKeyConstraints());
        }
    }
}
