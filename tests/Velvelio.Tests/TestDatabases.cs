using Microsoft.Data.Sqlite;
using MySql.Data.MySqlClient;
using System.Data.Common;
using Velvelio.Database;
using Xunit;

// DB keeps one static default connection, so tests that use it must run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velvelio.Tests
{
    /// <summary>
    /// Fresh, empty databases registered as the "velvelio" default connection, the way the
    /// program joins a connection, a driver and a QueryFactory.
    /// </summary>
    public static class TestDatabases
    {
        public const string ConnectionName = "velvelio";

        /// <summary>
        /// Engine names for theory data: one row per database engine.
        /// </summary>
        public static IEnumerable<object[]> Engines => new[] { new object[] { "sqlite" }, new object[] { "mariadb" } };

        public static TestDatabase Create(string engine)
        {
            return engine == "sqlite" ? Sqlite() : MariaDb();
        }

        /// <summary>
        /// A new SQLite file in the temp folder, deleted on dispose.
        /// </summary>
        public static TestDatabase Sqlite()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"velvelio-test-{Guid.NewGuid():N}.db");
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, ForeignKeys = false }.ConnectionString);

            return new TestDatabase("sqlite", connection, new SqliteDriver()) { Path = path };
        }

        /// <summary>
        /// A new database with a unique name on the MariaDB server given by the
        /// VELVELIO_TEST_MYSQL_* environment variables, dropped on dispose.
        /// </summary>
        public static TestDatabase MariaDb()
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_HOST") ?? "127.0.0.1",
                Port = uint.Parse(Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_PORT") ?? "3306"),
                UserID = Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_USER") ?? "velvelio",
                Password = Environment.GetEnvironmentVariable("VELVELIO_TEST_MYSQL_PASSWORD") ?? "velvelio",
            };

            // Connected without a database first, as the program does, then the database is
            // created and selected.
            var database = new TestDatabase("mariadb", new MySqlConnection(builder.ConnectionString), new MySqlDriver())
            {
                Server = builder.Server,
                Port = builder.Port,
                Username = builder.UserID,
                Password = builder.Password,
                Database = $"velvelio_test_{Guid.NewGuid():N}",
            };

            database.Factory.Schema().CreateDatabase(database.Database);
            database.Factory.ChangeDatabase(database.Database);

            return database;
        }
    }

    /// <summary>
    /// A registered test database with what a ConnectionInfo needs to reach it again.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Engine { get; }
        public QueryFactory Factory { get; }
        public string Server { get; init; }
        public uint? Port { get; init; }
        public string Database { get; init; }
        public string Username { get; init; }
        public string Password { get; init; }
        public string Path { get; init; }

        public TestDatabase(string engine, DbConnection connection, IDatabaseDriver driver)
        {
            Engine = engine;
            Factory = new QueryFactory(connection, driver);
            DB.RegisterConnection(TestDatabases.ConnectionName, Factory);
        }

        public override string ToString() => Engine;

        public void Dispose()
        {
            if (Engine == "mariadb")
            {
                Factory.ExecuteRaw($"DROP DATABASE `{Database}`;");
            }

            Factory.Connection.Dispose();
            DB.UnregisterConnection(TestDatabases.ConnectionName);

            if (DB.DefaultConnection == Factory)
            {
                DB.DefaultConnection = null;
            }

            if (Path != null)
            {
                SqliteConnection.ClearAllPools();
                File.Delete(Path);
            }
        }
    }
}
