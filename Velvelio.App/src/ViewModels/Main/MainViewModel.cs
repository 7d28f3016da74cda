/*
 * Drives the main window: it keeps an ordered collection of navigation tabs, each holding a stack
 * of pages, and acts as the navigation service that pages and the navbar call to open a page in a
 * new tab or on top of the selected tab. Every change of selected page is broadcast as a
 * SelectedPageChangedMessage, which the navbar uses to highlight its matching item. It also tracks
 * the cash register assigned to the logged-in user, reloading its balance when a created
 * transaction touches its cash account or the assignment changes. It also hosts an optional
 * quick-sale panel whose lifetime is bound to IsQuickSaleOpen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.CashReport;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Hub;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.ViewModels.NewSale;

namespace Velvelio.App.ViewModels.Main
{
    public class MainViewModel : ObservableRecipient, INavigationService, IRecipient<BusinessNameChangedMessage>,
        IRecipient<EntityChangedMessage<Transaction>>, IRecipient<AssignedCashRegisterChangedMessage>
    {
        private NavigationTab selectedTab;

        public ViewModels.Entities.UserViewModel User { get; }
        public NavbarViewModel Navbar { get; }

        public string BusinessName { get; private set; }
        public bool NavbarIsCollapsed { get; private set; }
        /// <summary>
        /// Setting a different tab re-announces the selected page; assigning the tab that is
        /// already selected raises nothing, because SetProperty returns false.
        /// </summary>
        public NavigationTab SelectedTab
        {
            get => selectedTab;
            set
            {
                if (SetProperty(ref selectedTab, value))
                {
                    NotifySelectedPageChanged();
                }
            }
        }

        public IRelayCommand OpenAboutPageCommand { get; }
        public IRelayCommand OpenHelpCommand { get; }
        public IRelayCommand OpenUserProfileCommand { get; }
        public IRelayCommand LogoutCommand { get; }
        public IRelayCommand CloseCurrentTabCommand { get; }
        public IRelayCommand GoPreviousPageCommand { get; }
        public IRelayCommand OpenNewTabCommand { get; }
        public IRelayCommand OpenNewSaleCommand { get; }
        public IRelayCommand OpenNewTransactionCommand { get; }
        public IRelayCommand ToggleNavbarCommand { get; }
        public IRelayCommand OpenDebugPageCommand { get; }
        public IRelayCommand OpenMyCashRegisterCommand { get; }
        public IRelayCommand ToggleQuickSaleCommand { get; }

        /// <summary>
        /// Default routing that Navigate uses when the caller passes none and the selected page is
        /// not a sale editor.
        /// </summary>
        public NavigationRoutingMode RoutingMode { get; set; }

        public decimal MyCashRegisterBalance { get; private set; }
        public bool MyCashRegisterBalanceIsNegative => MyCashRegisterBalance < 0;
        /// <summary>
        /// Null while the quick-sale panel is closed; IsQuickSaleOpen is derived from it.
        /// </summary>
        public QuickSaleViewModel? QuickSaleViewModel { get; private set; }
        /// <summary>
        /// May be null when no register is assigned; the balance refresh, the transaction handler
        /// and OpenMyCashRegisterCommand each check for that.
        /// </summary>
        public CashRegister MyCashRegister { get; private set; } 

        public string ToggleNavbarButtonTooltip { get; private set; } = "Cerrar barra de navegación";

        public ObservableCollection<NavigationTab> Tabs { get; } = new ObservableCollection<NavigationTab>();

        public MainViewModel()
        {
            OpenAboutPageCommand = new RelayCommand(OpenAboutPage);
            OpenHelpCommand = new RelayCommand(OpenHelp);
            OpenUserProfileCommand = new RelayCommand(OpenUserProfile);
            LogoutCommand = new RelayCommand(Logout, () => Auth.IsLoggedIn);
            CloseCurrentTabCommand = new RelayCommand(CloseCurrentTab);

            User = new ViewModels.Entities.UserViewModel(Auth.User());
            Navbar = new NavbarViewModel(this);

            QuickSaleViewModel = null;

            BusinessName = SharedValue.GetBusinessName();

            // Subscribed before any tab exists, so the first page added by navigation is already
            // activated as a message recipient.
            Tabs.CollectionChanged += Tabs_CollectionChanged;

            ToggleNavbarCommand = new RelayCommand(ToggleNavbar);
            // Going back needs at least two pages in the selected tab, so the root page of a tab
            // is never popped this way.
            GoPreviousPageCommand = new RelayCommand(GoPreviousPage, () => SelectedTab != null && SelectedTab.Count > 1);
            OpenNewTabCommand = new RelayCommand(OpenNewTab, () => CanOpenNewTab);
            OpenNewSaleCommand = new RelayCommand(OpenNewSale, () => CanOpenNewSale);
            OpenNewTransactionCommand = new RelayCommand(OpenNewTransaction);
            OpenMyCashRegisterCommand = new RelayCommand(OpenMyCashRegister, () => MyCashRegister != null);
            OpenDebugPageCommand = new RelayCommand(OpenDebugPage);
            ToggleQuickSaleCommand = new RelayCommand(ToggleQuickSale, () => CanOpenNewSale);

            // The user's assigned registers are loaded before the current register is looked up
            // and its balance is read.
            Auth.User().Load("AssignedCashRegisters.CashRegister");
            MyCashRegister = CashRegister.GetCurrent();
            RefreshMyCashRegisterBalance();
        }

        /// <summary>
        /// Runs when the quick-sale form closes by any route, including the cancel issued by
        /// CloseQuickSale; it unhooks itself and clears the panel so that IsQuickSaleOpen turns
        /// false.
        /// </summary>
        private void QuickSaleViewModel_Closed(object? sender, FormClosedEventArgs e)
        {
            ((QuickSaleViewModel)sender!).Closed -= QuickSaleViewModel_Closed;
            QuickSaleViewModel = null;
            OnPropertyChanged(nameof(QuickSaleViewModel));
            OnPropertyChanged(nameof(IsQuickSaleOpen));
        }

        /// <summary>
        /// Reloads the register's cash account and reads its current balance; it does nothing while
        /// no register is assigned.
        /// </summary>
        public void RefreshMyCashRegisterBalance()
        {
            if (MyCashRegister == null)
            {
                return;
            }

            MyCashRegister.Load("CashAccount");
            MyCashRegisterBalance = MyCashRegister.CashAccount.GetCurrentBalance();

            OnPropertyChanged(nameof(MyCashRegisterBalance));
            OnPropertyChanged(nameof(MyCashRegisterBalanceIsNegative));
        }

        private void OpenNewTransaction()
        {
            Navigate<HubIndexViewModel>(routingMode: NavigationRoutingMode.NewTab);
        }

        private void OpenMyCashRegister()
        {
            // Refreshes the balance shown in the header before opening the register details in a
            // new tab.
            RefreshMyCashRegisterBalance();
            Navigate<CashRegisterDetailsViewModel>(routingMode: NavigationRoutingMode.NewTab);
        }

        private void OpenDebugPage()
        {
            Navigate<DebugViewModel>();
        }

        /// <summary>
        /// Opens the dashboard in a new tab; until this or another navigation runs, Tabs is empty
        /// and SelectedTab is null.
        /// </summary>
        public void InitializeFirstPage()
        {
            Navigate<DashboardViewModel>(routingMode: NavigationRoutingMode.NewTab);
        }

        public bool CanOpenNewSale => Auth.Can(SalePolicy.Create);
        /// <summary>
        /// Caps open tabs at 25; Tabs_CollectionChanged re-evaluates the command on each add or
        /// remove.
        /// </summary>
        public bool CanOpenNewTab => Tabs.Count < 25;

        private void ToggleNavbar()
        {
            NavbarIsCollapsed = !NavbarIsCollapsed;
            ToggleNavbarButtonTooltip = NavbarIsCollapsed ? "Abrir barra de navegación" : "Cerrar barra de navegación";
            OnPropertyChanged(nameof(NavbarIsCollapsed));
            OnPropertyChanged(nameof(ToggleNavbarButtonTooltip));
        }

        private void OpenNewTab()
        {
            Navigate<DashboardViewModel>(routingMode: NavigationRoutingMode.NewTab);
        }

        private void OpenNewSale()
        {
            Navigate<SaleEditViewModel>(routingMode: NavigationRoutingMode.NewTab);
        }

        /// <summary>
        /// Does nothing if a panel is already open. The new view model gets a navigation event with
        /// no argument, and if it prevents navigation the panel is not shown.
        /// </summary>
        private void OpenQuickSale()
        {
            if (QuickSaleViewModel == null)
            {
                QuickSaleViewModel newVM = new();
                newVM.Closed += QuickSaleViewModel_Closed;
                NavigationEvent @event = new (null);
                newVM.OnNavigatedTo(@event);
                if (@event.NavigationWasPrevented)
                {
                    return;
                }
                QuickSaleViewModel = newVM;
                OnPropertyChanged(nameof(QuickSaleViewModel));
                OnPropertyChanged(nameof(IsQuickSaleOpen));
            }
        }
        
        private void CloseQuickSale()
        {
            QuickSaleViewModel?.CancelCommand.Execute(null);
        }

        /// <summary>
        /// Two-way bindable flag: setting it to true opens the panel and setting it to false
        /// cancels it. The getter only reflects whether a view model exists, so the value flips
        /// only once the open or close actually completes.
        /// </summary>
        public bool IsQuickSaleOpen
        {
            get => QuickSaleViewModel != null;
            set
            {
                if (value)
                {
                    OpenQuickSale();
                }
                else
                {
                    CloseQuickSale();
                }
            }
        }

        private void ToggleQuickSale()
        {
            if (IsQuickSaleOpen)
            {
                CloseQuickSale();
            }
            else
            {
                OpenQuickSale();
            }
        }

        /// <summary>
        /// Pops the top page of the selected tab and re-announces the selected page so that the
        /// navbar and the back command follow.
        /// </summary>
        private void GoPreviousPage()
        {
            SelectedTab?.PopPage();
            NotifySelectedPageChanged();
        }

        /// <summary>
        /// Keeps messenger registrations in step with the pages in Tabs. The page of each added tab
        /// is activated to receive messages. The page of each removed tab is deactivated or, if it
        /// is not an ObservableRecipient, unregistered from the default messenger. Only each tab's
        /// current Page is handled.
        /// </summary>
        private void Tabs_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Al agregar una tab, activar el ObservableRecipient correspondiente para escuchar los mensajes correctamente
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (NavigationTab newTab in e.NewItems!) 
                {
                    if (newTab.Page is ObservableRecipient vm)
                    {
                        vm.IsActive = true;
                    }
                }
            }

            // Al cerrar una tab, liberar los mensajes de ese ViewModel
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (NavigationTab removedTab in e.OldItems!) 
                {
                    INavigationPage page = removedTab.Page;
                    
                    // Desactivar el Recipient para no recibir más mensajes
                    if (page is ObservableRecipient vm)
                    {
                        vm.IsActive = false;
                    }
                    // Si el Page no hereda de ObservableRecipient: Desregistrar los mensajes del VM
                    else if (page != null)
                    {
                        WeakReferenceMessenger.Default.UnregisterAll(page);
                    }
                }
            }

            // The tab count changed, so the 25-tab limit on opening a new tab is checked again.
            OpenNewTabCommand.NotifyCanExecuteChanged();
        }

        private void Logout() => Auth.Logout(sendLogoutMessage: true);

        private void OpenAboutPage() => Navigate<AboutViewModel>();
        private void OpenUserProfile() => Navigate<ViewModels.Forms.UserProfileFormViewModel>();

        private void OpenHelp()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Constants.HelpUrl,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Order of precedence: an explicit mode wins, then NewTab when the selected page is a
        /// SaleEditViewModel, then RoutingMode. Example: Navigate&lt;AboutViewModel&gt;() while a
        /// sale is being edited opens About in a new tab instead of pushing it over the sale.
        /// </summary>
        private NavigationRoutingMode DetermineRoutingMode(NavigationRoutingMode? routingMode)
        {
            if (routingMode != null)
            {
                return (NavigationRoutingMode)routingMode;
            }

            if (SelectedTab?.Page is SaleEditViewModel)
            {
                return NavigationRoutingMode.NewTab;
            }

            return this.RoutingMode;
        }

        /// <summary>
        ///  Navega al Page indicado. Si el modo de ruteo resultante es NewTab, o si no hay una tab seleccionada, se abre una nueva tab
        ///  con el page, en caso contrario, se navega al page en la tab seleccionada actual.
        /// </summary>
        public T? Navigate<T>(object? argument = null, NavigationRoutingMode? routingMode = null) where T : class, INavigationPage
        {
            // The page is resolved from the container, or constructed with its dependencies
            // injected if it is not registered.
            T page = ActivatorUtilities.GetServiceOrCreateInstance<T>(Ioc.Default);
            routingMode = DetermineRoutingMode(routingMode);
            NavigationEvent @event = new(argument);
            // The page receives the argument before it is shown and may cancel; a cancelled
            // navigation returns null and leaves the tabs untouched.
            page.OnNavigatedTo(@event);

            if (@event.NavigationWasPrevented)
            {
                return null;
            }

            if (SelectedTab == null || routingMode == NavigationRoutingMode.NewTab)
            {
                NavigationTab newTab = new(page, argument);
                // When the tab reports that it has no pages left, it is removed from Tabs.
                newTab.TabEmpty += NavigationTab_TabEmpty;
                Tabs.Add(newTab);
                SelectedTab = newTab;
            }
            else
            {
                SelectedTab.PushPage(page, argument);
            }
            NotifySelectedPageChanged();
            return page;
        }

        private void NavigationTab_TabEmpty(object? sender, EventArgs e)
        {
            Tabs.Remove((NavigationTab)sender!);
        }

        /// <summary>
        /// Matches only a tab whose current page is the given one. A root page closes its whole
        /// tab, while a deeper page is popped.
        /// </summary>
        public void Close(INavigationPage page, bool? result = null)
        {
            NavigationTab? pageTab = Tabs.FirstOrDefault(w => w.Page == page);

            if (pageTab != null)
            {
                // Como el page es la raiz
                if (pageTab.Count == 1)
                {
                    Tabs.Remove(pageTab);
                }
                else
                {
                    pageTab.PopPage();
                }

                GoPreviousPageCommand.NotifyCanExecuteChanged();
            }
        }
        
        /// <summary>
        /// Shared close shortcut: an open quick-sale panel is closed first, and the selected tab is
        /// removed only when no panel is open.
        /// </summary>
        private void CloseCurrentTab()
        {
            if (IsQuickSaleOpen)
            {
                CloseQuickSale();
            }else if(SelectedTab != null){
                
                Tabs.Remove(SelectedTab);
                
            }
        }
        
        /// <summary>
        /// Re-checks the back command and broadcasts the current page, or null when no tab is
        /// selected.
        /// </summary>
        private void NotifySelectedPageChanged()
        {
            GoPreviousPageCommand.NotifyCanExecuteChanged();
            WeakReferenceMessenger.Default.Send(new SelectedPageChangedMessage(SelectedTab?.Page));
        }

        public void Receive(BusinessNameChangedMessage message)
        {
            BusinessName = message.NewName;
            OnPropertyChanged(nameof(BusinessName));
        }

        /// <summary>
        /// Only created transactions can trigger a refresh, and only if at least one movement posts
        /// to the assigned register's cash account. Example: movements on accounts 7 and 12 trigger
        /// a refresh when CashAccountId is 12; with CashAccountId 3 nothing happens.
        /// </summary>
        public void Receive(EntityChangedMessage<Transaction> message)
        {

            if (MyCashRegister == null)
            {
                return;
            }
            
            // Solo obtenemos el saldo de mi caja si la transacción afecta a mi caja y si fue creada (no eliminada)
            if (message.ChangeType == EntityChangeType.Created)
            {
                bool affectsMyCash = false;
                foreach (Movement movement in message.Entity.Movements)
                {
                    if (movement.AccountId == MyCashRegister.CashAccountId)
                    {
                        affectsMyCash = true;
                        break;
                    }
                }

                if (affectsMyCash)
                {
                    RefreshMyCashRegisterBalance();
                }
            }
        }

        /// <summary>
        /// Applies only when the change is for the logged-in user on this workstation. The new
        /// register is stored, the dependent commands are re-evaluated, any open quick sale is
        /// cancelled and the balance is reloaded.
        /// </summary>
        public void Receive(AssignedCashRegisterChangedMessage message)
        {
            Workstation workstation = Ioc.Default.GetRequiredService<WorkstationService>().GetWorkstation();
            if (message.User.Id == Auth.UserId() && message.Workstation.Id == workstation.Id)
            {
                MyCashRegister = message.NewCashRegister!;
                OnPropertyChanged(nameof(MyCashRegister));
                OpenMyCashRegisterCommand.NotifyCanExecuteChanged();
                
                // Cerrar la venta rápida si se cambia la caja asignada
                CloseQuickSale();
                ToggleQuickSaleCommand.NotifyCanExecuteChanged();
                OpenNewSaleCommand.NotifyCanExecuteChanged();
             
                RefreshMyCashRegisterBalance();
            }
        }
    }
}
