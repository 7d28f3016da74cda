/*
 * Runs the startup database connection sequence off the UI thread and reports progress through
 * StatusText. It connects with the info held by the connection service and offers to create the
 * database when it does not exist. It then runs migrations and checks this client against the
 * minimum version stored in the database. Each failure shows an error and navigates back to the
 * connection form. Only when every step passes is the connection info saved and the page closed
 * with a true result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Logging;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Startup;

public class DbConnectionStatusViewModel : ObservableObject, INavigationPage
{
    private readonly ConnectionService connectionService;
    private readonly IDialogService dialogService;
    private readonly INavigationService navigationService;

    public string Title => "Conectando...";
    public IconChar Icon => default; 

    public DbConnectionStatusViewModel(
        ConnectionService connectionService,
        IDialogService dialogService,
        INavigationService navigationService)
    {
        this.connectionService = connectionService;
        this.dialogService = dialogService;
        this.navigationService = navigationService;
        ConnectToServerCommand = new AsyncRelayCommand(ConnectAsync);
        // Hands the async command to the shared exception handling helper, so exceptions escaping
        // ConnectAsync are dealt with there.
        VelvelioAsyncRelayCommand.HandleExceptions(ConnectToServerCommand);
    }
    
    public void OnNavigatedTo(NavigationEvent e)
    {
        
    }

    public IAsyncRelayCommand ConnectToServerCommand { get; }

    private string statusText = "";
    public string StatusText
    {
        get => statusText;
        protected set => SetProperty(ref statusText, value);
    }
    
    protected async Task ConnectAsync()
    {
        // Connect blocks on database work and dialogs, so it runs on a thread-pool thread. The
        // StatusText changes are then raised from that thread.
        await Task.Run(Connect);
    }

    protected void Connect()
    { 
        // The info is needed here only for the database name shown in the create prompt.
        var info = connectionService.GetConnectionInfoOrFail();
        
        StatusText = "Conectando";
        
        if (!connectionService.TryToConnectToDatabase(out var e))
        {
            StatusText = "Conectando...";
            // A missing database is the only recoverable connection failure. If the user agrees
            // and creation succeeds, control falls through to migrations without another connect
            // attempt; any other error returns to the form.
            if (e is DatabaseDoesNotExistException)
            {
                if (!dialogService.Ask($"La Base de Datos \"{info.Database}\" no existe. \r\n¿Desea que ZenroVel cree una base de datos por usted?", "Crear Base de datos"))
                {
                    //no database and user doesn't want to create it
                    navigationService.Navigate<DbConnectionFormViewModel>();
                    return;
                }
                
                if (!connectionService.TryToCreateDatabase(out e))
                {
                    StatusText = "No se puede conectar";
                    Logger.Warning(e);
                    dialogService.ShowError($"{e.Message}\n\nPor favor verifique que el usuario tiene los permisos administrativos suficientes para crear una base de datos.", "Error intentando crear la base de datos");
                    navigationService.Navigate<DbConnectionFormViewModel>();
                    return;
                }
            }
            else
            {
                //some other connection error
                StatusText = "No se puede conectar";
                dialogService.ShowError(e.Message, "Error conectando al servidor de base de datos");
                navigationService.Navigate<DbConnectionFormViewModel>();
                return;
            }
        }
        
        StatusText = "Un momento...";
        // Migrations run on both a newly created and an existing database. The minimum client
        // version is read only after they succeed.
        if (!connectionService.TryToRunMigrations(out e))
        {
            StatusText = "No se puede conectar";
            Logger.Error(e);
            dialogService.ShowError(e.Message, "Error actualizando la base de datos a la última versión");
            navigationService.Navigate<DbConnectionFormViewModel>();
            return;
        }

        var clientMinVersion = SharedValue.GetClientMinVersion();
        if (!CheckClientVersion(clientMinVersion))
        {
            StatusText = "No se puede conectar";
            var currentVersion = Constants.AppDisplayVersion;
            var downloadUrl = Constants.WebsiteDownloadUrl;
            string message = $"La versión actual de ZenroVel ({currentVersion}) no es compatible con la versión de ZenroVel mínima requerida por esta base de datos (v{clientMinVersion}).";
            message += "\n\nPor favor actualice a la última versión de ZenroVel para poder continuar.";
            message += $"\n\nPuede descargar la última versión de ZenroVel desde: {downloadUrl}";
            message += "\n\nSe abrirá la web de descarga en su navegador.";
            dialogService.ShowError(message, "Versión de ZenroVel no compatible");
            // UseShellExecute hands the download address to the shell, so the system's default
            // handler, normally the browser, opens it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = downloadUrl, UseShellExecute = true });
            navigationService.Navigate<DbConnectionFormViewModel>();
            return;
        }
        
        connectionService.SaveConnectionInfo();
        navigationService.Close(this, true);
    }

    /// <summary>
    /// Compares the dotted minimum version with Constants.ClientVersion part by part, for as many
    /// parts as the minimum has, and parses each part with int.Parse. An all-zero value on either
    /// side skips the check. For example, a minimum of 1.4.0 against a client of 1.5.0 returns true
    /// at the second part, against 1.3.9 returns false there, and equal versions run to the end and
    /// return true.
    /// </summary>
    private bool CheckClientVersion(string clientMinVersion)
    {
        var version = clientMinVersion.Split('.').Select(part => int.Parse(part)).ToArray();
        var currentVersion = Constants.ClientVersion;
        if (version.All(v => v == 0) || currentVersion.All(v => v == 0))
        {
            return true;
        }
        
        for (int i = 0; i < version.Length; i++)
        {
            if (currentVersion[i] > version[i])
            {
                return true;
            }
            if (currentVersion[i] < version[i])
            {
                return false;
            }
        }

        return true; //same version
    }
}
