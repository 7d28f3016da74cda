/*
 * Adds no behaviour of its own; everything comes from the base class.
 */
using Velvelio.App.Services.Licence;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.Startup;

/// <summary>
/// ViewModel for the welcome screen.
/// </summary>
public class LicenceWelcomeViewModel : LicenceInvalidViewModel
{
    /// <summary>
    /// Both services go straight to the base constructor, unchecked and not stored here.
    /// </summary>
    public LicenceWelcomeViewModel(LicenceService licenceService, INavigationService navigationService)
        : base(licenceService, navigationService)
    {
    }
}
