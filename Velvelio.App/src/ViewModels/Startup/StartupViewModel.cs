/*
 * Drives the startup sequence and acts as the navigation service for its pages. Start checks, in
 * order, the licence, a verified database connection, a business name, a logged-in user and a
 * workstation for this device. It shows the page for the first unmet step; when all pass, it
 * ensures a cash register exists and sends StartupCompletedMessage. Start re-runs on activation,
 * on every Close, and on workstation, login and connection-info messages, so pages only report
 * back and the checks decide what comes next.
 */
using FontAwesome.Sharp;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using QuestPDF.Infrastructure;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.Licencing;
using System.ComponentModel.DataAnnotations;

namespace Velvelio.App.ViewModels.Startup;

public class StartupViewModel : ObservableRecipient, INavigationService,
    IRecipient<EntityChangedMessage<Workstation>>,
    IRecipient<LoginMessage>,
    IRecipient<ConnectionInfoChangedMessage>
{
    private INavigationPage? currentPage;
    public INavigationPage? CurrentPage
    {
        get => currentPage;
        protected set => SetProperty(ref currentPage, value);
    }
    public string AppVersion => Constants.AppName
        + " " + Constants.AppDisplayVersion
        + " - " + Constants.CurrentCommit;
    public string HelpLink => Constants.HelpUrl;
    public NavigationRoutingMode RoutingMode { get; set; }
    private readonly LicenceService licenceService;
    private readonly ConnectionService connectionService;
    private readonly WorkstationService workstationService;

    public StartupViewModel(
        LicenceService licenceService,
        ConnectionService connectionService,
        WorkstationService workstationService)
    {
        this.licenceService = licenceService;
        this.connectionService = connectionService;
        this.workstationService = workstationService;
    }

    /// <summary>
    /// The base activation registers the IRecipient handlers; saved connection info is restored
    /// before Start so the connection check can see it.
    /// </summary>
    protected override void OnActivated()
    {
        base.OnActivated();

        connectionService.RestoreConnectionInfo();
        Start();
    }

    private bool isConnectedToDatabase = false;

    protected void Start()
    {
        var licence = licenceService.GetLicence();
        SetupRollbarInfo(licence);
        SetupQuestPDFLicence();

        // Any status other than Ok stops the flow: Missing goes to the welcome page, every other
        // status to the invalid-licence page.
        if (licence.Status != VelvelioLicenceStatus.Ok)
        {
            if (licence.Status == VelvelioLicenceStatus.Missing)
            {
                Navigate<LicenceWelcomeViewModel>();
            }
            else
            {
                Navigate<LicenceInvalidViewModel>();
            }
            return;
        }

        // Having saved connection info is not enough; this flag is set only when the status or
        // login page closes with true, and cleared when the connection info changes.
        if (isConnectedToDatabase == false)
        {
            if (connectionService.ConnectionInfo == null)
            {
                Navigate<DbConnectionFormViewModel>();
            }
            else
            {
                Navigate<DbConnectionStatusViewModel>();
            }
            return;
        }

        // Checked before authentication, so an empty business name is set before any user is
        // created or logs in.
        if (SharedValue.GetBusinessName() == "")
        {
            Navigate<BusinessNameViewModel>();
            return;
        }

        if (Auth.IsAuthenticated() == false)
        {
            // Only admin users count: with no admin, the first-user page is shown even if other
            // users exist.
            var userExists = User.Where(nameof(User.Role), UserRole.Admin).Count<int>() > 0;
            if (!userExists)
            {
                Navigate<FirstUserCreateViewModel>();
            }
            else
            {
                Navigate<LoginViewModel>();
            }
            return;
        }

        if (!workstationService.TryGetWorkstation(out var workstation))
        {
            Navigate<WorkstationCreateViewModel>();
            return;
        }

        CashRegister.EnsureAtLeastOneCashRegisterExists(workstation);

        // Finally: Show the app!
        Messenger.Send(new StartupCompletedMessage());
    }

    private static void SetupRollbarInfo(VelvelioLicence licence)
    {
        // Without a licence, error reports carry only this device's id; otherwise the licence's
        // device id, email and name are used.
        if (licence.Status == VelvelioLicenceStatus.Missing)
        {
            var deviceId = VelvelioLicenceService.GetDeviceId();
            RollbarService.SetRollbarReportingUser(deviceId, null, null);
        }
        else
        {
            RollbarService.SetRollbarReportingUser(licence.DeviceId, licence.CustomerEmail, licence.CustomerName);
        }
    }

    private static void SetupQuestPDFLicence()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    public void Receive(EntityChangedMessage<Workstation> message)
    {
        Start();
    }

    public void Receive(LoginMessage message)
    {
        Start();
    }

    public void Receive(ConnectionInfoChangedMessage message)
    {
        // A changed (or reset) connection has not been checked yet.
        isConnectedToDatabase = false;
        Start();
    }

    public T Navigate<T>(object? argument = null, NavigationRoutingMode? routingMode = null) where T : class, INavigationPage
    {
        // ActivatorUtilities returns the registered page or builds one, filling constructor
        // parameters from Ioc.Default; OnNavigatedTo runs before CurrentPage is set, so the page
        // has its data when shown.
        var page = ActivatorUtilities.GetServiceOrCreateInstance<T>(CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default);
        page!.OnNavigatedTo(new NavigationEvent(argument));
        CurrentPage = page;
        return page;
    }

    public void Close(INavigationPage page, bool? result = default)
    {
        // Only the connection-status and login pages affect the flag: true sets it, false or null
        // clears it, e.g. login closing with false after a disconnect sends Start back to the
        // connection pages. Results from other pages are ignored and Start simply re-runs.
        if (page.GetType() == typeof(DbConnectionStatusViewModel))
        {
            isConnectedToDatabase = result == true;
        }
        else if (page.GetType() == typeof(LoginViewModel))
        {
             isConnectedToDatabase = result == true;
        }
        Start();
    }
}
