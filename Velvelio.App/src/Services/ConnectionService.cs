/*
 * Owns the current database connection settings, loads and saves them through an injected store,
 * and keeps the shared "velvelio" connection registered in DB in step with them. Setting
 * ConnectionInfo registers a new connection opened without a database and announces the change.
 * TryToConnectToDatabase then selects the database, or reports DatabaseDoesNotExistException so
 * the caller can try TryToCreateDatabase; TryToRunMigrations then applies migrations and seeds
 * data. DropDatabase removes the database for the current driver and resets the stored settings.
 * The Try methods report failures through their out parameter instead of throwing.
 */
using Velvelio.Database.Migrations;
using SqlKata.Execution;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Velvelio.Database;
using Velvelio.App.Migrations;
using Microsoft.Data.Sqlite;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;

#nullable enable
namespace Velvelio.App.Services
{
    /// <summary>
    /// Tells callers of TryToConnectToDatabase that the server was reached but the named database
    /// is missing.
    /// </summary>
    public class DatabaseDoesNotExistException : Exception
    {
        public DatabaseDoesNotExistException(string databaseName) : base($"Database {databaseName} does not exist")
        {
        }
    }
    public class ConnectionService
    {
        private readonly IStore<ConnectionInfo> connectionInfoStore;
        private ConnectionInfo? connectionInfo;

        public ConnectionService(IStore<ConnectionInfo> connectionInfoStore)
        {
            this.connectionInfoStore = connectionInfoStore;
        }

        public ConnectionInfo? ConnectionInfo
        {
            get { return connectionInfo; }
            set
            {
                // Compares references, since ConnectionInfo defines no equality of its own, so
                // assigning a different object with the same settings still rebuilds the
                // connection and sends the message.
                if (value != connectionInfo)
                {
                    if (connectionInfo != null)
                    {
                        // The handler is detached from the old connection before "velvelio" is
                        // registered again, so the old connection does not keep a reference to
                        // this service.
                        DB.Connection()!.Logger -= OnQueryExecuted;
                    }

                    var oldValue = connectionInfo;
                    connectionInfo = value;

                    if (value != null)
                    {
                        DB.RegisterConnection("velvelio", new Velvelio.Database.QueryFactory(
                            value.MakeDbConnection(
                                includeDatabase: false
                            ),
                            value.MakeDatabaseDriver()
                        ));
                        DB.Connection()!.Logger += OnQueryExecuted;
                    }

                    // Either value may be null here: the old one on the first assignment, the new
                    // one after ResetConnectionInfo.
                    WeakReferenceMessenger.Default.Send(new ConnectionInfoChangedMessage(value!, oldValue!));
                }
            }
        }

        public ConnectionInfo GetConnectionInfoOrFail()
        {
            if (connectionInfo == null)
            {
                throw new InvalidOperationException("ConnectionInfo is null");
            }
            return connectionInfo;
        }

        private void OnQueryExecuted(global::SqlKata.SqlResult query)
        {
        }

        public void RestoreConnectionInfo()
        {
            if (connectionInfo == null)
            {
                // Loads only when nothing is set yet. A store that returns null leaves the value
                // at null, and since null equals null, no message is sent.
                ConnectionInfo = this.connectionInfoStore.Load();
            }
        }

        public void SaveConnectionInfo()
        {
            if (ConnectionInfo != null)
            {
                this.connectionInfoStore.Save(ConnectionInfo);
            }
        }

        public void ResetConnectionInfo()
        {
            ConnectionInfo = null;
            this.connectionInfoStore.Reset();
        }

        /// <summary>
        /// Runs the callback and turns any exception into a false result, with the exception placed
        /// in the out parameter.
        /// </summary>
        protected bool Try([MaybeNullWhen(true)] out Exception? exception, Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
            exception = null;

            return true;
        }

        public bool TryToConnectToDatabase([MaybeNullWhen(true)] out Exception? exception)
        {
            exception = null;
            try
            {
                var connectionInfo = GetConnectionInfoOrFail();

                if (connectionInfo.Driver == DatabaseDriver.Sqlite)
                {
                    // DB.Connection() should be SqliteConnection and the database is in the file;
                    // it stays open, so the raw BEGIN/COMMIT of a transaction share one session.
                    if (DB.Connection()!.Connection!.State != System.Data.ConnectionState.Open)
                        DB.Connection()!.Connection!.Open();
                    return true;
                }

                // Server drivers are connected without a database, so the database is looked up by
                // name and selected on the same connection.
                if (DB.Connection()!.Schema().DatabaseExists(connectionInfo.Database))
                {
                    DB.Connection()!.ChangeDatabase(connectionInfo.Database);
                    return true;
                }
                else
                {
                    exception = new DatabaseDoesNotExistException(connectionInfo.Database);
                    return false;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public bool TryToCreateDatabase([MaybeNullWhen(true)] out Exception? exception)
        {
            return Try(out exception, () =>
            {
                var connectionInfo = GetConnectionInfoOrFail();

                DB.Connection()!.Schema().CreateDatabase(connectionInfo.Database);
                DB.Connection()!.ChangeDatabase(connectionInfo.Database);
            });
        }

        public bool TryToRunMigrations([MaybeNullWhen(true)] out Exception? exception)
        {
            return Try(out exception, () =>
            {
                RunMigrations();
            });
        }

        /// <summary>
        /// The migration repository must exist before migrations run, and seeding starts only after
        /// migrator.Run has returned.
        /// </summary>
        protected void RunMigrations()
        {
            var migrator = new Migrator();

            migrator.EnsureRepositoryExists();
            IEnumerable<Migration> migrations = MigrationsProvider.GetMigrations();

            migrator.Run(migrations);

            new SeedDatabase().Execute();
        }

        public void DropDatabase()
        {
            var info = GetConnectionInfoOrFail();
            var databaseName = info.Database;

            switch (info.Driver)
            {
                case DatabaseDriver.MySql:
                    {
                        // Backticks in the name are doubled so the name stays inside its quoted
                        // identifier; for example, a`b becomes `a``b`.
                        DB.Connection()!.ExecuteRaw($@"DROP DATABASE `{databaseName?.Replace("`", "``")}`;");
                        break;
                    }
                case DatabaseDriver.SqlServer:
                    {
                        var db = DB.Connection()!;
                        var quotedName = databaseName?.Replace("]", "]]");
                        // The connection moves to master first, and SINGLE_USER WITH ROLLBACK
                        // IMMEDIATE ends other sessions and rolls back their work, because SQL
                        // Server will not drop a database that is in use.
                        db.ExecuteRaw($@"USE [master];");
                        db.ExecuteRaw($@"ALTER DATABASE [{quotedName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;");
                        db.ExecuteRaw($@"DROP DATABASE [{quotedName}];");
                        break;
                    }
                case DatabaseDriver.Sqlite:
                    {
                        try
                        {
                            // The file can be deleted only once no connection holds it, so the
                            // open connection is closed and pooled connections are cleared first.
                            DB.Connection()!.Connection!.Close();
                            SqliteConnection.ClearAllPools();
                            string? filePath = info.Path;
                            if (System.IO.File.Exists(filePath))
                            {
                                System.IO.File.Delete(filePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure here, such as the file still being locked, is rethrown
                            // with a user-facing message asking to close the application and
                            // delete the file by hand.
                            throw new Exceptions.VelvelioException("No se puede eliminar el archivo de la base de datos. Por favor, cierre la aplicación y elimine el archivo manualmente.", ex);
                        }
                        break;
                    }
                default:
                    throw new NotSupportedException($"The database driver {info.Driver} does not supports dropping database.");
            }
            // Reached only when the drop succeeded. It clears the in-memory settings, which
            // detaches the query logger and sends a change message, then removes the stored copy.
            ResetConnectionInfo();
        }
    }
}
