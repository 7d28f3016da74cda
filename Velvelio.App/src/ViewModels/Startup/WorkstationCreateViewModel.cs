/*
 * Asks for a name for this device's workstation, showing the host name for reference, and creates
 * it through WorkstationService. The page neither closes nor navigates; StartupViewModel re-runs
 * Start when it receives an EntityChangedMessage<Workstation>.
 */
using System.ComponentModel.DataAnnotations;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Startup;

public class WorkstationCreateViewModel : ObservableValidator, INavigationPage
{
    public string Title => "Nuevo puesto";
    public IconChar Icon => IconChar.None;

    public string HostName { get; }

    private string workstationName = string.Empty;
    private readonly WorkstationService workstationService;

    public WorkstationCreateViewModel(WorkstationService workstationService)
    {
        this.workstationService = workstationService;

        // Enabled only while there are no validation errors; the name setter refreshes this state
        // on each change.
        CreateCommand = new RelayCommand(Create, () =>
        {
            return !HasErrors;
        });

        HostName = workstationService.GetHostName();
    }

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Nombre")]
    public string WorkstationName
    {
        get => workstationName;
        set
        {
            SetProperty(ref workstationName, value, true);
            CreateCommand.NotifyCanExecuteChanged();
        }
    }

    public IRelayCommand CreateCommand { get; }

    private void Create()
    {
        // Re-validating catches a name that was never edited and so never validated.
        ValidateAllProperties();
        if (HasErrors) return;
        workstationService.CreateWorkstationForCurrentDevice(workstationName);
    }

    /// <summary>
    /// Any other instance of this page counts as equal, whatever name it holds.
    /// </summary>
    public bool Equals(INavigationPage? other)
    {
        return other is WorkstationCreateViewModel;
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        // nothing here at the moment
    }
}
