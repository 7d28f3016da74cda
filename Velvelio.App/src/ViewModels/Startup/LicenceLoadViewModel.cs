/*
 * Drives the licence file loading page and exposes the device id. The user picks a .lic file and
 * the licence service loads it. On success it shows a message with licence details and closes the
 * page with true. Otherwise it shows an error chosen by the licence status and stays open so
 * another file can be tried. Cancel closes with false, and the request command moves to the
 * licence request page instead.
 */
using System;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.Licencing;

namespace Velvelio.App.ViewModels.Startup;

public class LicenceLoadViewModel : INavigationPage
{
    public IRelayCommand LoadLicenceCommand { get; }
    public IRelayCommand CancelCommand { get; }
    public IRelayCommand RequestLicenceCommand { get; }
    
    private readonly LicenceService licenceService;
    private readonly IDialogService dialogService;
    private readonly INavigationService navigationService;

    public string Title => "Cargar archivo de licencia";
    public string DeviceId { get; }
    
    public IconChar Icon => IconChar.InfoCircle;
    
    public LicenceLoadViewModel(
        LicenceService licenceService,
        IDialogService dialogService,
        INavigationService navigationService
            ) 
    {
        this.licenceService = licenceService;
        this.navigationService = navigationService;
        this.dialogService = dialogService;
        LoadLicenceCommand = new RelayCommand(LoadLicence);
        CancelCommand = new RelayCommand(Cancel);
        RequestLicenceCommand = new RelayCommand(RequestLicence);
        
        // Read once when the page is built and exposed as a read-only property for display.
        DeviceId = VelvelioLicenceService.GetDeviceId();
    }

    private void RequestLicence()
    {
        navigationService.Navigate<LicenceRequestViewModel>();
    }

    private void Cancel()
    {
        navigationService.Close(this, false);
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        
    }

    private void LoadLicence()
    {
        string filter = $"Archivo de licencia de {Constants.AppName} (*.lic)|*.lic";
        // Returns silently when the file dialog is dismissed without a selection.
        if(!dialogService.GetOpenFileDialog("Seleccionar archivo de licencia", filter, out var filePath))
            return;
        
        var licence = licenceService.LoadLicenceFromFile(filePath);
        
        if(licence.Status == VelvelioLicenceStatus.Ok) 
        {
            var message = GetSuccessMessage(licence);
            var licenceDetailsMessage = LicenceDetailsMessage.GetLicenceDetails(licence);
            // The load is reported to Rollbar only when the environment constant is production.
            if (Constants.Environment == "production")
            {
                Rollbar.RollbarLocator.RollbarInstance.Info("Licence loaded");
            }
            dialogService.ShowSuccess($"{message}\n\n{licenceDetailsMessage}", Constants.AppName);
            navigationService.Close(this, true);
            return;
        }
        
        dialogService.ShowError(GetErrorMessage(licence), Constants.AppName);
    }
    
    /// <summary>
    /// Picks the success text in priority order. Any earlier licence gives the renewal text, even
    /// when the new one is a trial. Otherwise a trial licence gives the trial text, and anything
    /// else gives the purchase thanks.
    /// </summary>
    public string GetSuccessMessage(VelvelioLicence licence)
    {
        if (licenceService.HasAnyPreviousLicence())
        {
            return $"Su licencia se ha renovado. Muchas gracias por continuar utilizando {Constants.AppName}";
        }

        if (licence.LicenceKind == LicenceKind.Trial)
        {
            return $"Se ha activado una licencia de prueba de producto. " +
                    $"Ahora puede probar y utilizar {Constants.AppName} con fines no comerciales. " +
                   $"Si le gusta el producto, considere adquirir una licencia de uso comercial.";
        }

        return $"Muchas gracias por adquirir {Constants.AppName}.";
    }
    
    /// <summary>
    /// Maps each failure status to a message and adds the licence dates where they explain the
    /// failure. The invalid-format group shows the status name and its numeric value. For a device
    /// mismatch, a blank licence device id gives a could-not-identify line instead of the id. Ok or
    /// any unlisted status falls to the generic support text.
    /// </summary>
    public string GetErrorMessage(VelvelioLicence licence)
    {
        var status = licence.Status;
        return status switch
        {
            VelvelioLicenceStatus.InternalError or VelvelioLicenceStatus.NotInitialized => "Error al comprobar la licencia. Por favor contáctese con el servicio técnico de " + Constants.AppName + ".",
            VelvelioLicenceStatus.InvalidFileOrMissing => "Por favor seleccione un archivo de licencia válido",
            VelvelioLicenceStatus.Expired => $"La licencia que seleccionó ya ha exipirado. La fecha de expiración de la licencia es: {licence.ExpirationDate}",
            VelvelioLicenceStatus.NotYetValid => $"El periodo de validez de la licencia que seleccionó todavía no ha empezado. La fecha de comienzo de la licencia es: {licence.StartingDate}",
            VelvelioLicenceStatus.InvalidFormat or VelvelioLicenceStatus.InvalidSignature or VelvelioLicenceStatus.DecryptionFailed => $"La licencia que seleccionó es inválida. Por favor seleccione una licencia válida. Código de error: {licence.Status} ({(int)licence.Status})",
            VelvelioLicenceStatus.DeviceMismatch =>
                $"La licencia que seleccionó no se corresponde a este dispositivo."+
                $"{(string.IsNullOrWhiteSpace(licence.DeviceId) ? "\nNo se pudo identificar el dispositivo de esta licencia" : "\nEl código de dispositivo de la licencia seleccionada es: " +licence.DeviceId)}",
            _ => "Error al comprobar la licencia. Por favor contáctese con el servicio técnico de " + Constants.AppName + "."
        };
    }
}
