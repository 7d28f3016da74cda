/*
 * Login page of the startup flow: the user picks one of the connected database's users and enters
 * a password. Login runs on a background task. On success it saves the login time and sends a
 * LoginMessage, which StartupViewModel answers by re-running its startup checks. Disconnecting
 * clears the saved connection and caches, then closes the page with false, which clears
 * StartupViewModel's connected flag.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Rollbar;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.Services;
using Velvelio.Database.Eloquent;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Messaging;

namespace Velvelio.App.ViewModels.Startup;

public class LoginViewModel : ObservableValidator, INavigationPage
{
    public string Title => "Ingresar";
    public IconChar Icon => IconChar.None;
    private UserViewModel? user;

    [Required(ErrorMessage = "El campo {0} es requerido")]
    public UserViewModel? User
    {
        get => user;
        // Each change re-validates and refreshes whether the login command can run.
        set
        {
            SetProperty(ref user, value, true);
            LoginCommand.NotifyCanExecuteChanged();
        }
    }

    private string password = string.Empty;

    [Required(ErrorMessage = "El campo {0} es requerido")]
    public string Password
    {
        get => password;
        set
        {
            SetProperty(ref password, value, true);
            LoginCommand.NotifyCanExecuteChanged();
        }
    }
    public IList<UserViewModel> Users { get; private set; } = new List<UserViewModel>();
    private string loginButtonText = "Ingresar";
    public string LoginButtonText
    {
        get => loginButtonText;
        protected set => SetProperty(ref loginButtonText, value);
    }
    public string CurrentDatabaseName { get; private set; } = string.Empty;

    public IAsyncRelayCommand LoginCommand { get; }
    public IRelayCommand DisconnectFromDatabaseCommand { get; }

    private readonly IDialogService dialogService;
    private readonly ConnectionService connectionService;
    private readonly WorkstationService workstationService;
    private readonly INavigationService navigationService;

    public LoginViewModel(
        IDialogService dialogService,
        ConnectionService connectionService,
        WorkstationService workstationService,
        INavigationService navigationService)
    {
        this.dialogService = dialogService;
        this.connectionService = connectionService;
        this.workstationService = workstationService;
        this.navigationService = navigationService;

        // Disabled while any field has errors or a login is already running, which blocks a second
        // parallel attempt.
        LoginCommand = new AsyncRelayCommand(LoginAsync, () =>
        {
            return !HasErrors && !LoginCommand.IsRunning;
        });
        LoginCommand.HandleExceptions();

        DisconnectFromDatabaseCommand = new RelayCommand(DisconnectFromDatabase);
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        // Users and CurrentDatabaseName raise no notifications; they are filled here, before
        // StartupViewModel sets this page as CurrentPage.
        Users = Velvelio.App.Models.User.All()
            .Select(model => new UserViewModel(model))
            .ToList();
        CurrentDatabaseName = connectionService.GetConnectionInfoOrFail().GetDatabaseDisplayLabel();

        // With exactly one user the choice is preselected, leaving only the password to type.
        if (Users.Count == 1)
        {
            User = Users.First();
        }
    }

    private Task LoginAsync()
    {
        // Task.Run moves the login and its database work off the calling thread; the command's
        // IsRunning covers the whole call.
        return Task.Run(Login);
    }

    private void Login()
    {
        ValidateAllProperties();
        if (HasErrors) return;

        if (User is null) return;
        LoginButtonText = "Ingresando";

        // sendLoginMessage is false because this method sends LoginMessage itself, after the login
        // time has been saved.
        var authenticated = Auth.Login(User.Model.Id, Password, sendLoginMessage: false);
        if (!authenticated)
        {
            LoginButtonText = "Ingresar";
            // The field is reset without validation and errors are cleared, so the emptied
            // password does not immediately show the required-field error.
            SetProperty(ref password, "", nameof(Password));
            ClearErrors();
            dialogService.ShowError("La contraseña introducida es incorrecta.", "Error al iniciar sesión");
            return;
        }

        var user = Auth.User();
        user!.LastLoginAt = DateTime.Now;
        user!.Save();

        if (Constants.Environment == "production")
        {
            RollbarLocator.RollbarInstance.Info("User logged in");
        }

        LoginButtonText = "Ingresar";
        WeakReferenceMessenger.Default.Send(new LoginMessage(user));
    }

    private void DisconnectFromDatabase()
    {
        var response = dialogService.Ask($"¿Desea cerrar la conexión a la base de datos \"{CurrentDatabaseName}\"?",
            "Cambiar de base de datos");
        if (response)
        {
            // Forgets the connection and drops cached workstation data and shared values before
            // closing with false, which makes StartupViewModel clear its connected flag and re-run
            // Start.
            connectionService.ResetConnectionInfo();
            workstationService.RemoveCachedData();
            SharedValue.ClearCache();
            navigationService.Close(this, false);
        }
    }
}
