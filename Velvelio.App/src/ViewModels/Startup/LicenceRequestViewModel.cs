/*
 * Collects contact details for a full or trial licence request and posts them to a contact-form
 * endpoint. Fields are validated as they are set and again on Send. A successful HTTP status shows
 * a confirmation and closes the page with true. A failed status or HttpRequestException shows an
 * error and leaves the form open. OnNavigatedTo can preselect the kind from the navigation
 * argument; if a licence already exists, it forces a full request and prefills name, company and
 * email.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Controls;
using Velvelio.Licencing;

namespace Velvelio.App.ViewModels.Startup;

public class LicenceRequestViewModel : ObservableValidator, INavigationPage
{
    public string Title => "Solicitar licencia";

    /// <summary>
    /// RegularExpressionAttribute needs the whole value to match: a run of non-space characters, a
    /// space, then anything, so two words pass and a single word fails.
    /// </summary>
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Nombre")]
    [RegularExpression(@"[^\s]+ .+", ErrorMessage = "Escriba su nombre y apellido completo")]
    public string Name
    {
        get => name;
        set => SetProperty(ref name, value, true);
    }

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Teléfono")]
    public string Phone
    {
        get => phone;
        set => SetProperty(ref phone, value, true);
    }

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Email")]
    [EmailAddress(ErrorMessage = "El email no es válido")]
    public string Email
    {
        get => email;
        set => SetProperty(ref email, value, true);
    }

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Empresa")]
    public string Business
    {
        get => business;
        set => SetProperty(ref business, value, true);
    }

    /// <summary>
    /// Both flags are derived from licenceKind; setting either one flips the kind.
    /// </summary>
    public bool IsFullLicence
    {
        get => !IsTrialLicence;
        set => IsTrialLicence = !value;
    }

    public bool IsTrialLicence
    {
        get => licenceKind == LicenceKind.Trial;
        set
        {
            // Notifications fire only on a real change, and for both properties because both read
            // licenceKind.
            if (value != IsTrialLicence)
            {
                licenceKind = value ? LicenceKind.Trial : LicenceKind.Full;
                OnPropertyChanged(nameof(IsTrialLicence));
                OnPropertyChanged(nameof(IsFullLicence));
            }
        }
    }
    public IAsyncRelayCommand SendCommand { get; }
    public IRelayCommand CancelCommand { get; }
    public string DeviceId { get; }
    /// <summary>
    /// Plain auto-property, so OnNavigatedTo changes it without a change notification.
    /// </summary>
    public bool ShowLicenceKindSelector { get; set; } = true;

    private string name = string.Empty;
    private string phone = string.Empty;
    private string email = string.Empty;
    private string business = string.Empty;

    private LicenceKind licenceKind = LicenceKind.Full;

    private readonly INavigationService navigationService;
    private readonly IDialogService dialogService;
    private readonly LicenceService licenceService;

    public FontAwesome.Sharp.IconChar Icon => FontAwesome.Sharp.IconChar.InfoCircle;

    public ContactInfoViewModel ContactInfoViewModel { get; } = new ContactInfoViewModel();

    public LicenceRequestViewModel(
        INavigationService navigationService,
        IDialogService dialogService,
        LicenceService licenceService
    )
    {
        this.navigationService = navigationService;
        this.dialogService = dialogService;
        this.licenceService = licenceService;

        SendCommand = new AsyncRelayCommand(Send);
        SendCommand.HandleExceptions();
        CancelCommand = new RelayCommand(Cancel);
        DeviceId = VelvelioLicenceService.GetDeviceId();
    }

    private void Cancel()
    {
        navigationService.Close(this, false);
    }

    private async Task Send()
    {
        // Validating everything here catches fields never touched, whose setters never ran
        // validation.
        ValidateAllProperties();
        if (HasErrors) return;

        try
        {
            // Exceptions other than HttpRequestException are not caught here and leave this
            // method.
            var response = await SendFormAsync();
            if (response.IsSuccessStatusCode)
            {
                ShowSuccessMessage();
            }
            else
            {
                ShowErrorMessage();
            }
        }
        catch (HttpRequestException)
        {
            ShowErrorMessage();
        }
    }

    private void ShowSuccessMessage()
    {
        dialogService.ShowSuccess("Sus datos se han enviado. Nos pondremos en contacto con usted a la brevedad.", "Mensaje enviado");
        // StartupViewModel ignores the result for this page type and simply re-runs its startup
        // checks.
        navigationService.Close(this, true);
    }

    private void ShowErrorMessage()
    {
        dialogService.ShowError(
            "No se pudo enviar el formulario en este momento. Por favor comuníquese con el equipo de ZenroVel.",
            "Error al enviar el formulario");
    }

    private async Task<HttpResponseMessage> SendFormAsync()
    {
        var url = Constants.ContactFormEndpoint;
        // Each value passes through StringUtils.TrimToNull and a null result is sent as an empty
        // string, so every key is always present; licence_kind carries the enum member name, e.g.
        // "Trial".
        var dict = new Dictionary<string, string>
        {
            ["name"] = StringUtils.TrimToNull(Name) ?? "",
            ["phone"] = StringUtils.TrimToNull(Phone) ?? "",
            ["email"] = StringUtils.TrimToNull(Email) ?? "",
            ["business"] = StringUtils.TrimToNull(Business) ?? "",
            ["licence_kind"] = licenceKind.ToString(),
            ["device_id"] = DeviceId,
        };

        using HttpClient client = new();
        HttpContent content;
        // Chooses the body format for the same dictionary: a JSON object or form-urlencoded
        // fields.
        if (Constants.ContactFormSendAsJson)
        {
            var bodyStr = JsonSerializer.Serialize(dict);
            content = new StringContent(bodyStr, Encoding.UTF8, "application/json");
        }
        else
        {
            content = new FormUrlEncodedContent(dict);
        }
        client.DefaultRequestHeaders.Referrer = new Uri(Constants.ContactFormReferer);
        // Disposes the content once the request has completed and the method returns.
        using var _ = content;
        return await client.PostAsync(url, content);
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        // A LicenceKind argument preselects the kind; it is written to the field, so no change
        // notification is raised.
        if (e.Argument is LicenceKind kind)
        {
            licenceKind = kind;
        }

        // Autofill form with previous data, if we have it
        var licence = licenceService.GetLicence();
        // Only a missing licence keeps the kind selector. With any other status, the request
        // becomes a full licence, overriding any navigation argument, and name, company and email
        // come from the current licence.
        if (licence.Status == VelvelioLicenceStatus.Missing)
        {
            ShowLicenceKindSelector = true;
        }
        else
        {
            licenceKind = LicenceKind.Full;
            ShowLicenceKindSelector = false;
            Name = licence.CustomerName;
            Business = licence.CustomerCompany;
            Email = licence.CustomerEmail;
        }
    }
}
