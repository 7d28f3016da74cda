/*
 * Form for a SQLite connection, which needs only a file path. The path starts from saved
 * ConnectionInfo or a default. It can be picked through a save-file dialog or reset to the
 * default, and GetConnectionInfo packs it into a Sqlite ConnectionInfo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Services;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Velvelio.App.ViewModels.Startup.Database;

public class SqliteForm : ObservableValidator, IDatabaseDetailsForm
{
    public string DefaultPath { get; }
    [Display(Name = "Ruta")]
    public string Path
    {
        get => path;
        set => SetProperty(ref path, value, true);
    }
    public IRelayCommand BrowseCommand { get; }
    public IRelayCommand ResetCommand { get; }
    private readonly IDialogService dialogService;
    private string path = "";

    public SqliteForm(ConnectionInfo? info = null)
    {
        // Resolved from the global Ioc.Default container because the constructor takes only the
        // optional info; GetRequiredService throws if IDialogService is not registered.
        dialogService = Ioc.Default.GetRequiredService<IDialogService>();
        DefaultPath = Constants.DefaultSqlitePath;
        // No info means a new connection, so the default path is shown; saved info whose Path is
        // null yields an empty string.
        Path = info == null ? DefaultPath : info.Path ?? "";
        BrowseCommand = new RelayCommand(Browse);
        ResetCommand = new RelayCommand(Reset);
    }

    public bool Validate()
    {
        ValidateAllProperties();
        return !HasErrors;
    }

    public ConnectionInfo GetConnectionInfo()
    {
        return new ConnectionInfo
        {
            Driver = DatabaseDriver.Sqlite,
            Path = Path,
        };
    }

    private void Browse()
    {
        var filter = "Archivos de base de datos de SQLite (*.sqlite3 *.db *.sqlite )|*.sqlite3;*.db;*.sqlite|Todos los archivos (*.*)|*.*";
        // Only the file name of the current path is offered as the suggested name, and Path
        // changes only when the dialog is confirmed.
        var filename = System.IO.Path.GetFileName(Path);
        if (dialogService.GetSaveFileDialog("Seleccionar archivo de Base de datos", filter, filename, out string newPath))
        {
            Path = newPath;
        }
    }

    private void Reset()
    {
        Path = DefaultPath;
    }
}
