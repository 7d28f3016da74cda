/*
 * Lets the user pick a database driver and fill in that driver's connection form. It then stores
 * the resulting connection info on the connection service and moves on to the connection status
 * page. When built, it takes the driver from the connection info already held by the service, or
 * else the first available driver, and prefills the form from that info. Choosing another driver
 * replaces the form with an empty one.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Startup.Database;

namespace Velvelio.App.ViewModels.Startup;


public class DbConnectionFormViewModel : ObservableValidator, INavigationPage
{
    private DatabaseDriverViewModel driver;

    public string Title => "Conectar a la Base de Datos";
    public IconChar Icon => default;

    private readonly INavigationService navigationService;
    private readonly ConnectionService connectionService;
    public IRelayCommand ConnectCommand { get; }

    private IDatabaseDetailsForm form;
    public DbConnectionFormViewModel(INavigationService navigationService, ConnectionService connectionService)
    {
        this.navigationService = navigationService;
        this.connectionService = connectionService;
        ConnectCommand = new RelayCommand(Connect);
        var info = this.connectionService.ConnectionInfo;
        if (info != null)
        {
            driver = DatabaseDriverViewModel.Find(info.Driver)!;
        }
        else
        {
            driver = AvailableDriversList.FirstOrDefault()!;
        }
        
        form = driver.CreateForm(info);
    }
    
    
    public void OnNavigatedTo(NavigationEvent e)
    {
        
    }

    [Display(Name ="Motor de base de Datos")]
    public DatabaseDriverViewModel Driver
    {
        get => driver;
        set
        {
            if (SetProperty(ref driver, value))
            {
                // The form is replaced only when the driver actually changes, and it gets null
                // info, so values typed for one driver are not carried into another driver's form.
                Form = Driver.CreateForm(null);
            }
        }
    }

    public IList<DatabaseDriverViewModel> AvailableDriversList => DatabaseDriverViewModel.GetAll();

    public IDatabaseDetailsForm Form
    {
        get => form;
        private set => SetProperty(ref form, value);
    }

    private void Connect()
    {
        if (Form.Validate())
        {
            // The info is stored on the connection service before navigating, because the status
            // page reads it back from that service to connect.
            var connectionInfo = Form.GetConnectionInfo();
            connectionService.ConnectionInfo = connectionInfo;
            navigationService.Navigate<DbConnectionStatusViewModel>();
        }
    }
}
