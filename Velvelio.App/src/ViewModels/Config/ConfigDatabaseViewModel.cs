/*
 * Shows the active database connection and offers two destructive actions. Disconnecting asks for
 * confirmation, resets the stored connection, clears the workstation and shared-value caches, and
 * logs out. Dropping the database is open only to administrators and opens
 * DatabaseDropConfirmViewModel in a pop-up. That view model enables its command only once the
 * typed word matches the target word. It then drops the database, clears the same caches, raises
 * Closed, reports success and logs out.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Velvelio.App.Messages;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Startup.Database;
using System;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigDatabaseViewModel : INavigationPage
    {
        public string Title => "Base de Datos";
        public IconChar Icon => IconChar.Database;

        public IRelayCommand DropDatabaseCommand { get; }
        public IRelayCommand DisconnectFromDatabaseCommand { get; }

        private readonly IDialogService dialogService;
        private readonly WorkstationService workstationService;
        private readonly ConnectionService connectionService;

        /// <summary>
        /// Read from the service on every access instead of being cached, so each property below
        /// reflects the connection at the moment the view reads it.
        /// </summary>
        public ConnectionInfo ConnectionInfo => connectionService.GetConnectionInfoOrFail();

        public ConfigDatabaseViewModel(IDialogService dialogService, WorkstationService workstationService, ConnectionService connectionService)
        {
            this.dialogService = dialogService;
            this.workstationService = workstationService;
            this.connectionService = connectionService;
            // The admin check runs each time the command is queried, against the user logged in at
            // that moment.
            this.DropDatabaseCommand = new RelayCommand(DropDatabase, () => Auth.User().IsAdmin);
            this.DisconnectFromDatabaseCommand = new RelayCommand(DisconnectFromDatabase);
        }

        public string Driver => DatabaseDriverViewModel.Find(ConnectionInfo.Driver)?.Label ?? "Desconocido";

        public bool IsSqlite => ConnectionInfo.Driver == DatabaseDriver.Sqlite;

        public string SqlitePath => ConnectionInfo.Path ?? "";

        public string Server => ConnectionInfo.Server;

        /// <summary>
        /// A port of 5432 is shown as "5432", while no port shows the default label.
        /// </summary>
        public string Port => ConnectionInfo.Port?.ToString() ?? "(Por defecto)";

        public string Database => ConnectionInfo.Database;

        public string Username => ConnectionInfo.Username;

        /// <summary>
        /// The stored password itself is never shown; only whether one is set.
        /// </summary>
        public string Password => !string.IsNullOrEmpty(ConnectionInfo.Password) ? "••••••••" : "(Sin contraseña)";

        public string MinimumRequiredClientVersion => $"{Constants.AppName} v{SharedValue.GetClientMinVersion()}";

        private void DisconnectFromDatabase()
        {
            var databaseLabel = ConnectionInfo.GetDatabaseDisplayLabel();

            // Nothing changes unless the user confirms. The connection is reset before the caches
            // are cleared, and the logout, which sends its message, comes last.
            if (dialogService.Ask($"¿Desea cerrar la conexión a la base de datos \"{databaseLabel}\"?", "Cerrar la conexión"))
            {
                connectionService.ResetConnectionInfo();
                workstationService.RemoveCachedData();
                SharedValue.ClearCache();
                Auth.Logout(sendLogoutMessage: true);
            }
        }

        private void DropDatabase()
        {
            // Built through the container so its three services are injected. The label is set
            // afterwards because the constructor takes only services.
            var viewModel = ActivatorUtilities.CreateInstance<DatabaseDropConfirmViewModel>(Ioc.Default);
            viewModel.Database = ConnectionInfo.GetDatabaseDisplayLabel();
            WeakReferenceMessenger.Default.Send(new ShowPopUpWindowMessage(viewModel));
        }

        public void OnNavigatedTo(NavigationEvent e)
        {

        }
    }

    public class DatabaseDropConfirmViewModel : ObservableObject
    {
        public EventHandler? Closed;

        public string Database { get; set; } = "";

        public string SafeWord
        {
            get => safeWord;
            set
            {
                // Upper-cased before it is compared, so typing "borrar" in lowercase still matches
                // TargetSafeWord.
                value = value.ToUpperInvariant();
                if (SetProperty(ref safeWord, value))
                {
                    ConfirmCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public string TargetSafeWord => "BORRAR";
        public bool CanConfirm => SafeWord == TargetSafeWord;

        public IRelayCommand ConfirmCommand { get; }

        private readonly IDialogService dialogService;
        private readonly WorkstationService workstationService;
        private readonly ConnectionService connectionService;

        private string safeWord = "";

        public DatabaseDropConfirmViewModel(IDialogService dialogService, WorkstationService workstationService, ConnectionService connectionService)
        {
            this.dialogService = dialogService;
            this.workstationService = workstationService;
            this.connectionService = connectionService;
            this.ConfirmCommand = new RelayCommand(Confirm, () => CanConfirm);
        }

        private void Confirm()
        {
            // The drop runs first, so if it throws, the caches are left as they were and no logout
            // happens.
            connectionService.DropDatabase();
            this.workstationService.RemoveCachedData();
            SharedValue.ClearCache();
            // Closed is raised before the success dialog so the pop-up can close first.
            this.Closed?.Invoke(this, EventArgs.Empty);
            dialogService.ShowSuccess($"La base de datos \"{Database}\" fue eliminada exitosamente. ZenroVel se reiniciará.", "Base de datos eliminada exitosamente");
            Auth.Logout(sendLogoutMessage: true);
        }
    }
}
