/*
 * Pairs each supported database driver with a display label and description, and builds the
 * matching connection form for it. One shared list holds one instance per driver and is read
 * through GetAll and Find. CreateForm maps a driver to SqlServerForm, MySqlForm or SqliteForm. The
 * first two are thin StandardForm subclasses that only fix the driver.
 */
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Startup.Database;

public class DatabaseDriverViewModel : IEquatable<DatabaseDriverViewModel>
{
    public DatabaseDriver Value { get; }
    public string Label { get; }
    public string Description { get; }

    public DatabaseDriverViewModel(DatabaseDriver value, string label, string description)
    {
        Value = value;
        Label = label;
        Description = description;
    }

    /// <summary>
    /// Returning Label lets a list or combo box show the item as text without a template.
    /// </summary>
    public override string ToString()
    {
        return Label;
    }

    public bool Equals(DatabaseDriverViewModel? other)
    {
        return other!.Value == Value;
    }

    /// <summary>
    /// An enum value compares equal when it matches Value, so a bare DatabaseDriver can be compared
    /// directly against a view model; any other object goes to the base comparison.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is DatabaseDriver driver)
        {
            return driver == Value;
        }
        return base.Equals(obj);
    }

    /// <summary>
    /// Hashes only Value, the same field the Equals overloads compare.
    /// </summary>
    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }


    private static readonly IList<DatabaseDriverViewModel> allDrivers = new List<DatabaseDriverViewModel>
    {
        new(DatabaseDriver.MySql, "MySQL/MariaDB", ""),
        new(DatabaseDriver.Sqlite, "SQLite", ""),
        new(DatabaseDriver.SqlServer, "Microsoft SQL Server", ""),
    };

    /// <summary>
    /// Returns the shared list itself, so every caller sees the same three instances.
    /// </summary>
    public static IList<DatabaseDriverViewModel> GetAll()
    {
        return allDrivers;
    }

    /// <summary>
    /// First throws InvalidOperationException if nothing matches; the list holds MySql, Sqlite and
    /// SqlServer.
    /// </summary>
    public static DatabaseDriverViewModel Find(DatabaseDriver driver)
    {
        return allDrivers.First(r => r.Value == driver);
    }

    /// <summary>
    /// Returns a view model for the form that represents this database driver type
    /// </summary>
    /// <param name="info">If passed, this will initialize the form with info from a pre-existing connection.</param>
    /// <exception cref="NotImplementedException"></exception>
    public IDatabaseDetailsForm CreateForm(ConnectionInfo? info = null)
    {
        return Value switch
        {
            DatabaseDriver.SqlServer => new SqlServerForm(info),
            DatabaseDriver.MySql => new MySqlForm(info),
            DatabaseDriver.Sqlite => new SqliteForm(info),
            _ => throw new NotImplementedException(),
        };
    }
}

public class MySqlForm : StandardForm
{
    public MySqlForm(ConnectionInfo? info = null) : base(DatabaseDriver.MySql, info)
    {
    }
}
public class SqlServerForm : StandardForm
{
    public SqlServerForm(ConnectionInfo? info = null) : base(DatabaseDriver.SqlServer, info)
    {
    }
}
