/*
 * Describes where the application's database lives and turns that description into an ADO.NET
 * connection, a matching Velvelio.Database driver and display text. The Driver value chooses the
 * branch in each method, and any value other than SQL Server, MySQL or SQLite throws. Server,
 * Port, Database and the credentials apply to the two server drivers, while Path is used only for
 * SQLite.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using DbConnection = System.Data.Common.DbConnection;
using Velvelio.Database;
using Microsoft.Data.Sqlite;

#nullable enable
namespace Velvelio.App.Services
{
    public class ConnectionInfo
    {
        public DatabaseDriver Driver { get; set; }
        public string Server { get; set; } = "";
        public uint? Port { get; set; }
        public string Database { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string? Path { get; set; }

        /// <summary>
        /// With includeDatabase false the connection string names no database, so the server can be
        /// reached before the database exists; the caller then checks for the database and switches
        /// to it.
        /// </summary>
        public DbConnection MakeDbConnection(bool includeDatabase = true)
        {
            switch (Driver)
            {
                case DatabaseDriver.SqlServer:
                    // SQL Server takes the port after a comma in the data source, so Server "db01"
                    // with Port 1433 gives "db01,1433".
                    var sqlConnectionInfo = new SqlConnectionStringBuilder
                    {
                        DataSource = Port == null ? Server : Server + "," + Port,
                    };

                    if (Username != null)
                    {
                        sqlConnectionInfo.UserID = Username;
                    }

                    if (Password != null)
                    {
                        sqlConnectionInfo.Password = Password;
                    }

                    if (includeDatabase)
                    {
                        sqlConnectionInfo.InitialCatalog = Database;
                    }

                    return new SqlConnection(sqlConnectionInfo.ConnectionString);

                case DatabaseDriver.MySql:

                    var myConnectionInfo = new MySqlConnectionStringBuilder();
                    // MySQL keeps server and port as separate settings, and the port is left at
                    // the builder's default when none is set.
                    myConnectionInfo.Server = Server;
                    if (Port != null)
                    {
                        myConnectionInfo.Port = (uint)Port;
                    }

                    if (Username != null)
                    {
                        myConnectionInfo.UserID = Username;
                    }

                    if (Password != null)
                    {
                        myConnectionInfo.Password = Password;
                    }

                    if (includeDatabase)
                    {
                        myConnectionInfo.Database = Database;
                    }

                    return new MySqlConnection(myConnectionInfo.ConnectionString);

                case DatabaseDriver.Sqlite:

                    // SQLite needs only the file path, and foreign key enforcement is turned off
                    // in the connection string.
                    var builder = new SqliteConnectionStringBuilder
                    {
                        DataSource = Path,
                        ForeignKeys = false,
                    };

                    return new SqliteConnection(builder.ConnectionString);


                default:
                    throw new Exception("Unknown driver");
            }
        }

        public IDatabaseDriver MakeDatabaseDriver()
        {
            // Picks the driver object that matches the same Driver value MakeDbConnection switches
            // on.
            return Driver switch
            {
                DatabaseDriver.SqlServer => new SqlServerDriver(),
                DatabaseDriver.MySql => new MySqlDriver(),
                DatabaseDriver.Sqlite => new SqliteDriver(),
                _ => throw new Exception("Unknown driver"),
            };
        }

        public override string ToString()
        {
            switch (Driver)
            {
                case DatabaseDriver.SqlServer:
                    // A null Port prints as nothing, so Server "localhost" without a port shows as
                    // "SQL Server (localhost:)".
                    return $"SQL Server ({Server}:{Port})";
                case DatabaseDriver.MySql:
                    return $"MySQL ({Server}:{Port})";
                case DatabaseDriver.Sqlite:
                    return $"SQLite ({Path})";
                default:
                    throw new Exception("Unknown driver");
            }
        }

        public string GetDatabaseDisplayLabel()
        {
            if (this.Driver == DatabaseDriver.Sqlite)
            {
                // Shows only the file name, so "C:\data\velvelio.db" gives "velvelio.db".
                return System.IO.Path.GetFileName(this.Path!);
            }

            return this.Database;
        }
    }
}
