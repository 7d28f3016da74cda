/*
 * Explains why the stored licence cannot be used and offers three ways forward: loading a licence
 * file, or requesting a full or trial licence. The constructor reads the licence from the licence
 * service and turns its status into one fixed message. Each of the three commands does nothing but
 * navigate to another page, and the request commands pass the wanted licence kind along.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Controls;
using Velvelio.Licencing;

namespace Velvelio.App.ViewModels.Startup;

/// <summary>
/// Implements only the navigation contract and raises no change notifications, so every bound
/// property must already hold its final value when construction ends.
/// </summary>
public class LicenceInvalidViewModel : INavigationPage
{
    private readonly INavigationService navigationService;
    private readonly LicenceService licenceService;
    
    public string Title => Constants.AppName;
    public FontAwesome.Sharp.IconChar Icon => default;

    public IRelayCommand LoadLicenceCommand { get; }
    public IRelayCommand RequestFullLicenceCommand { get; }
    public IRelayCommand RequestTrialLicenceCommand { get; }

    public ContactInfoViewModel ContactInfoViewModel { get; } = new ContactInfoViewModel();

    /// <summary>
    /// The message is built once from the licence status at construction time and does not change
    /// afterwards.
    /// </summary>
    public LicenceInvalidViewModel(LicenceService licenceService, INavigationService navigationService)
    {
        this.navigationService = navigationService;
        this.licenceService = licenceService;
        // The licence is fetched first because the message reads its status, dates and device
        // code.
        var licence = this.licenceService.GetLicence();
        Message = GetErrorMessage(licence);
        LoadLicenceCommand = new RelayCommand(LoadLicence);
        RequestFullLicenceCommand = new RelayCommand(RequestFullLicence);
        RequestTrialLicenceCommand = new RelayCommand(RequestTrialLicence);
    }

    private void RequestTrialLicence()
    {
        // Trial and full requests open the same request page, and only the kind argument differs.
        navigationService.Navigate<LicenceRequestViewModel>(LicenceKind.Trial);
    }

    private void RequestFullLicence()
    {
        navigationService.Navigate<LicenceRequestViewModel>(LicenceKind.Full);
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        
    }

    private void LoadLicence()
    {
        navigationService.Navigate<LicenceLoadViewModel>();
    }
    
    public string Message { get; }

    /// <summary>
    /// Builds the text for a licence that failed at startup. Format, signature and decryption
    /// failures share one message but show the status name and its number so they can still be told
    /// apart.
    /// </summary>
    protected string GetErrorMessage(VelvelioLicence licence)
    {
        var status = licence.Status;
        // A DeviceMismatch message adds the licence's own device code only when it is not blank,
        // then always adds this computer's code and a hint about hardware changes. An Ok status
        // reaching this page means the check failed in some other way, so the user is asked to
        // restart and then contact support. NotInitialized and any status not listed get the same
        // short generic text.
        return status switch
        {
            VelvelioLicenceStatus.InvalidFileOrMissing => $"Su archivo de licencia no fue encontrado. Por favor seleccione un archivo de licencia para continuar utilizando {Constants.AppName}",
            VelvelioLicenceStatus.Expired => $"Su licencia de producto ha exipirado. La fecha de expiración de la licencia es: {licence.ExpirationDate}. Para continuar utilizando {Constants.AppName} deberá renovar su licencia y cargar el nuevo archivo de licencia.",
            VelvelioLicenceStatus.NotYetValid => $"El periodo de validez de su licencia de producto todavía no ha empezado. La fecha de comienzo de la licencia es: {licence.StartingDate}",
            VelvelioLicenceStatus.InvalidFormat or VelvelioLicenceStatus.InvalidSignature or VelvelioLicenceStatus.DecryptionFailed => $"Su licencia de producto es inválida. Por favor seleccione una licencia válida. Código de error: {licence.Status} ({(int)licence.Status})",
            VelvelioLicenceStatus.DeviceMismatch => $"Su licencia de producto no se corresponde a este dispositivo."+
                                                 $"{(string.IsNullOrWhiteSpace(licence.DeviceId) ? "" : "\nEl código de dispositivo de la licencia seleccionada es: " + licence.DeviceId + ". ")}"+
                                                 "\nEl código de dispositivo de este ordenador es: " + VelvelioLicenceService.GetDeviceId() +
                                                 "\n\nEste error puede darse si usted cambió recientemente algun componente de hardware del equipo. ",
            VelvelioLicenceStatus.Ok => "Error al comprobar la licencia. Por favor cierre y abra el programa de nuevo. Si el problema persiste, contáctese con el soporte técnico de "+Constants.AppName,
            VelvelioLicenceStatus.NotInitialized => $"Error al comprobar la licencia.",
            _ => $"Error al comprobar la licencia."
        };
    }
}
