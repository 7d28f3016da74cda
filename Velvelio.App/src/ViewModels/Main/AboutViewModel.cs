/*
 * Shows the product version, contact details and the current licence on an about page, and offers
 * two commands that navigate to the licence load page and the licence request page. The licence is
 * read once, in the constructor, into get-only properties. The class raises no change
 * notifications, so a licence loaded later appears only in a newly built instance.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Startup;

namespace Velvelio.App.ViewModels.Main;

public class AboutViewModel : INavigationPage
{
    private readonly INavigationService navigationService;

    public IconChar Icon => IconChar.CircleInfo;
    public string Title => "Acerca de ZenroVel";
    public string ProductVersion { get; } = $"Versión {Constants.AppDisplayVersion} (Build {Constants.CurrentCommit})";

    public ContactInfoViewModel ContactInfoViewModel { get; } = new();

    public string LicenceStatus { get; }
    public string LicenceDeviceId { get; }

    public IRelayCommand OpenLicenceLoadWindowCommand { get; }
    public IRelayCommand OpenLicenceRequestWindowCommand { get; }

    public AboutViewModel(LicenceService licenceService, INavigationService navigationService)
    {
        this.navigationService = navigationService;

        // Read only here, so LicenceStatus and LicenceDeviceId keep these values for the life of
        // the instance.
        var licence = licenceService.GetLicence();

        this.LicenceDeviceId = licence.DeviceId;
        this.LicenceStatus = LicenceDetailsMessage.GetLicenceDetails(licence);

        OpenLicenceLoadWindowCommand = new RelayCommand(OpenLicenceLoadWindow);
        OpenLicenceRequestWindowCommand = new RelayCommand(OpenLicenceRequestWindow);
    }

    private void OpenLicenceRequestWindow()
    {
        this.navigationService.Navigate<LicenceRequestViewModel>();
    }

    private void OpenLicenceLoadWindow()
    {
        this.navigationService.Navigate<LicenceLoadViewModel>();
    }

    public void OnNavigatedTo(NavigationEvent e)
    {

    }
}
