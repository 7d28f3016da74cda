/*
 * Extends SqlKata's query factory with schema building, raw scalar calls and a counted transaction
 * scope. Queries are compiled by the driver's SqlKata compiler, while DDL and transaction
 * statements come from its schema compiler. Transaction runs a callback between StartTransaction
 * and CommitTransaction and rolls back on failure. All three methods share transactionLevel, so
 * each start must be matched by one commit or rollback.
 */
using System;
using Dapper;
using System.Data;
using SqlKata;
using SqlKata.Execution;
using Velvelio.Database.Schema;

namespace Velvelio.Database
{
    public class QueryFactory : SqlKata.Execution.QueryFactory
    {
        /// <summary>
        /// Nesting depth of open transaction scopes, raised by every start and lowered by every
        /// commit or rollback that passes its zero check.
        /// </summary>
        private int transactionLevel = 0;

        public QueryFactory(IDbConnection connection, IDatabaseDriver driver, int timeout = 30) : base(connection, driver.Compiler, timeout)
        {
            this.SchemaCompiler = driver.SchemaCompiler;
        }
        public SchemaCompiler SchemaCompiler { get; }

        public SchemaQuery Schema()
        {
            // Each call builds a new SchemaQuery on this connection and copies the current Logger
            // to it.
            return new SchemaQuery(this.Connection, SchemaCompiler)
            {
                Logger = this.Logger
            };
        }
        
        public void ChangeDatabase(string databaseName)
        {
            // Takes DB's default factory, so this throws InvalidOperationException when no default
            // is registered.
            var conn = DB.Connection().Connection;
            
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();    
            }
            
            conn.ChangeDatabase(databaseName);
        }

        #region SqlKata overwrites
        /// <summary>
        /// Returns a <see cref="IDataReader"/> result based on the <see cref="Query"/>
        /// </summary>
        /// <param name="query">The query to be executed</param>
        /// <param name="transaction">The transaction instance, to be set, when executing the query in a transactional context</param>
        /// <param name="timeout">The query timeout. When set in the query, this value overrides the default query factory timeout value</param>
        /// <returns>A <see cref="IDataReader"/></returns>
        public IDataReader ExecuteReader(Query query, IDbTransaction transaction = null, int? timeout = null)
        {
            var compiled = CompileAndLog(query);
            
            // A timeout passed here wins; null falls back to QueryTimeout, so null with
            // QueryTimeout 30 gives 30 seconds.
            var cmd = new CommandDefinition(
                commandText: compiled.Sql,
                parameters: compiled.NamedBindings,
                transaction: transaction,
                commandTimeout: timeout ?? QueryTimeout,
                commandType: null,
                flags: CommandFlags.Buffered,
                cancellationToken: default
            );

            return Connection.ExecuteReader(cmd);
        }
        /// <summary>
        /// Sends the SQL text as is, with no bindings, and returns the first column of the first
        /// row as T.
        /// </summary>
        public T ExecuteRaw<T>(string rawSql, IDbTransaction transaction = null, int? timeout = null)
        {
            var cmd = new CommandDefinition(
                commandText: rawSql,
                transaction: transaction,
                commandTimeout: timeout == null ? QueryTimeout : timeout,
                flags: CommandFlags.Buffered
            );
            
            return Connection.ExecuteScalar<T>(cmd);
        }
        public object ExecuteRaw(string rawSql, IDbTransaction transaction = null, int? timeout = null)
        {
            var cmd = new CommandDefinition(
                commandText: rawSql,
                transaction: transaction,
                commandTimeout: timeout == null ? QueryTimeout : timeout,
                flags: CommandFlags.Buffered
            );

            return Connection.ExecuteScalar(cmd);
        }
        
        #endregion
        
        
        
        #region Transaction Stuff

        public T Transaction<T>(Func<T> callback)
        {
            try
            {
                StartTransaction();

                T result = callback.Invoke();

                CommitTransaction();

                return result;
            }
            catch
            {
                // Any exception from start, callback or commit leads here; errors from the
                // rollback itself are swallowed so that the bare throw rethrows the first
                // exception.
                try
                {
                    RollbackTransaction();
                }
                catch { }
                throw;
            }
        }
        public void Transaction(Action callback)
        {
            try
            {
                StartTransaction();

                callback.Invoke();

                CommitTransaction();
            }
            catch
            {
                try
                {
                    RollbackTransaction();
                }
                catch { }
                throw;
            }
        }

        public void StartTransaction()
        {
            transactionLevel++;

            // Don't allow nested transactions in Sqlite.
            if (SchemaCompiler.EngineCode == "sqlite" && transactionLevel > 1)
            {
                // Inner sqlite levels only count: a second start moves the level from 1 to 2 and
                // sends nothing, while mysql sends another begin.
                return;
            }
            Connection.Execute(SchemaCompiler.CompileBeginTransaction());
        }
        public void CommitTransaction()
        {
            if (transactionLevel == 0)
            {
                throw new Exception("Cannot commit transaction. No transaction is pending at the moment.");
            }

            // Don't allow nested transactions in Sqlite.
            if (SchemaCompiler.EngineCode == "sqlite" && transactionLevel > 1)
            {
                // An inner sqlite commit only closes its level, so 2 becomes 1; the commit
                // statement is sent when level 1 commits.
                transactionLevel--;
                return;
            }

            Connection.Execute(SchemaCompiler.CompileCommitTransaction());
            // Lowered only after the commit statement succeeds, so a failed commit keeps the level
            // above zero for the rollback in Transaction.
            transactionLevel--;

        }
        public void RollbackTransaction()
        {
            if (transactionLevel > 0)
            {
                // There is no sqlite branch here: any level above zero sends the rollback
                // statement and lowers the level by one.
                Connection.Execute(SchemaCompiler.CompileRollbackTransaction());
                transactionLevel--;
            }
        }
        #endregion
        internal SqlResult CompileAndLog(Query query)
        {
            var compiled = Compiler.Compile(query);
            Logger(compiled);
            return compiled;
        }
    }
}
