/*
 * Shared form for server-based databases; the MySQL and SQL Server subclasses pass in their
 * driver. Fields are strings validated as they are set, and the constructor loads them from
 * optional saved ConnectionInfo. An ErrorsChanged handler mirrors the first error into
 * ErrorMessage. GetConnectionInfo trims the values, parses the port and substitutes the default
 * database name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Services;
using System.ComponentModel.DataAnnotations;

namespace Velvelio.App.ViewModels.Startup.Database;

public abstract class StandardForm : ObservableValidator, IDatabaseDetailsForm
{
    private readonly DatabaseDriver driver;
    public string DefaultDatabaseName { get; } = Constants.DefaultDatabaseName;

    private string server = "";
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Servidor")]
    public string Server { get => server; set => SetProperty(ref server, value, true); }

    /// <summary>
    /// RegularExpressionAttribute must match the whole value and lets an empty value pass, so a
    /// blank Database is valid and later replaced by DefaultDatabaseName; "my_db" passes, "my-db"
    /// fails.
    /// </summary>
    private string database = "";
    [Display(Name = "Base de Datos")]
    [RegularExpression("([0-9a-zA-Z_])+", ErrorMessage = "El nombre solo puede contener letras, números y guiones bajos.")]
    public string Database { get => database; set => SetProperty(ref database, value, true); }

    /// <summary>
    /// Kept as text so the box can hold blank or partial input; PortValidation checks it and
    /// GetConnectionInfo parses it.
    /// </summary>
    private string port = "";
    [Display(Name = "Puerto")]
    [CustomValidation(typeof(StandardForm), nameof(PortValidation))]
    public string Port {
        get => port.ToString();
        set => SetProperty(ref port, value, true);
    }

    private string username = "";
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Nombre de usuario")]
    public string Username { get => username; set => SetProperty(ref username, value, true); }

    private string password = "";
    [Display(Name = "Password")]
    public string Password { get => password; set => SetProperty(ref password, value, true); }

    public string ErrorMessage { get; protected set; } = "";

    public StandardForm(DatabaseDriver driver, ConnectionInfo? info = null)
    {
        this.driver = driver;
        if (info != null)
        {
            Server = info.Server;
            // The default name is shown as blank, and GetConnectionInfo turns blank back into the
            // default, so saved info using the default name round-trips unchanged.
            Database = info.Database == DefaultDatabaseName ? "" : info.Database;
            Username = info.Username;
            Port = info.Port.HasValue ? info.Port.Value.ToString() : "";
            Password = info.Password;
        }
        // ErrorMessage has a plain setter, so its change notification is raised by hand; it shows
        // the first error across all properties, or empty when none remain.
        ErrorsChanged += (s, e) =>
        {
            ErrorMessage = GetErrors().FirstOrDefault()?.ToString() ?? "";
            OnPropertyChanged(nameof(ErrorMessage));
        };
    }

    public bool Validate()
    {
        ValidateAllProperties();
        return !HasErrors;
    }

    public ConnectionInfo GetConnectionInfo()
    {
        // uint.TryParse leaves the port null when it is blank or not a number, e.g. "" gives null
        // and "3306" gives 3306.
        uint? parsedPort = null;
        if (uint.TryParse(Port, out uint p))
        {
            parsedPort = p;
        }

        return new ConnectionInfo
        {
            Driver = driver,
            Server = Server.Trim(),
            Password = Password.Trim(),
            Username = Username.Trim(),
            Port = parsedPort,
            Database = string.IsNullOrWhiteSpace(Database) ? DefaultDatabaseName : Database.Trim(),
        };
    }

    /// <summary>
    /// Blank input passes and later becomes a null port; otherwise it must parse as int and lie in
    /// 0–65535: "8080" passes, "70000" and "-1" fail the range, "abc" fails as not a number.
    /// </summary>
    public static ValidationResult? PortValidation(object? value, ValidationContext _)
    {
        if (value == null || string.IsNullOrWhiteSpace(value.ToString())) {
            return ValidationResult.Success;
        }
        if (int.TryParse(value.ToString(), out int port))
        {
            return port >= 0 && port <= 65535 ? ValidationResult.Success : new ValidationResult("El puerto debe estar entre 0 y 65535");
        }
        return new ValidationResult("El puerto debe ser un número");
    }
}
