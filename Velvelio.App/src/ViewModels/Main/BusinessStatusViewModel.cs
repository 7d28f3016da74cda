/*
 * Builds a dashboard of six summary cards and reloads them together. Each card gets the navigation
 * service, and the expenses card also gets the print service. The constructor only creates the
 * cards; they first fetch data when the page is navigated to. Refresh is reached both from
 * navigation and from RefreshCommand, and it calls Load on each card in a fixed order.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Exceptions;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.App.Services.Printing;
using Velvelio.App.ViewModels.Controls;

namespace Velvelio.App.ViewModels.Main;

public class BusinessStatusViewModel : ObservableObject, INavigationPage
{
    public string Title => "Estado del registro";
    public IconChar Icon => IconChar.ChartPie;

    public ClientsDebtsCard ClientsDebtsCard { get; private set; }
    public CashRegistersCard CashRegistersCard { get; private set; }
    public BanksCard BanksCard { get; private set; }
    public SuppliersCard SuppliersCard { get; private set; }
    public PaymentMethodsCard PaymentMethodsCard { get; private set; }
    public ExpensesCard ExpensesCard { get; private set; }

    public IRelayCommand RefreshCommand { get; }

    public BusinessStatusViewModel(INavigationService navigationService, IPrintService printService)
    {
        this.ClientsDebtsCard = new(navigationService);
        this.CashRegistersCard = new(navigationService);
        this.BanksCard = new(navigationService);
        this.SuppliersCard = new(navigationService);
        this.PaymentMethodsCard = new(navigationService);
        this.ExpensesCard = new(navigationService, printService);

        RefreshCommand = new RelayCommand(Refresh);
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
        // The permission check runs before any card loads, so an unauthorized user gets the
        // exception and no card runs its load.
        if (!Auth.Can(GeneralPolicy.ViewBusinessStatus))
            throw new UnauthorizedException();

        Refresh();
    }

    /// <summary>
    /// The loads run one after another, so an exception thrown by one Load stops the loads that
    /// follow it.
    /// </summary>
    private void Refresh()
    {
        ClientsDebtsCard.Load();
        CashRegistersCard.Load();
        BanksCard.Load();
        SuppliersCard.Load();
        PaymentMethodsCard.Load();
        ExpensesCard.Load();
    }
}
