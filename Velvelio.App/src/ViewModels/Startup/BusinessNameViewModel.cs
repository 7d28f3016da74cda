/*
 * Collects a business name on a startup page, requires it to be non-empty, and stores it in the
 * shared key-value record keyed BUSINESS_NAME, creating that record when none exists. After
 * saving, it closes the page with a true result.
 */
using System.ComponentModel.DataAnnotations;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.Startup;

public class BusinessNameViewModel : ObservableValidator, INavigationPage
{
    private readonly INavigationService navigationService;
    
    public string Title => "Definir nombre de la empresa";
    
    public IconChar Icon => default;

    public BusinessNameViewModel(INavigationService navigationService)
    {
        this.navigationService = navigationService;
        // The command is enabled only while no validation errors are recorded. HasErrors stays
        // false until a property is validated, so the button starts enabled with an empty name.
        // Create therefore revalidates everything before saving.
        CreateCommand = new RelayCommand(Create, () => !HasErrors);
    }

    private string businessName = string.Empty;
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Nombre")]
    public string BusinessName
    {
        get => businessName;
        set
        {
            // Passing true validates on every change, so the error list and the command's enabled
            // state, refreshed just after, follow each edit.
            SetProperty(ref businessName, value, true);
            CreateCommand.NotifyCanExecuteChanged();
        }
    }

    public IRelayCommand CreateCommand { get; }

    private void Create()
    {
        ValidateAllProperties();
        if (HasErrors) return;
    
        // Reuses the stored record when one exists, so the new name replaces its Value instead of
        // building a second record with the same key.
        var record = SharedValue.Find("BUSINESS_NAME");
        if (record is null)
        {
            record = new SharedValue();
            record.Key = "BUSINESS_NAME";
        }
        record.Value = BusinessName;
        record.Save();
        
        navigationService.Close(this, true);
    }

    public void OnNavigatedTo(NavigationEvent e) { }
}
