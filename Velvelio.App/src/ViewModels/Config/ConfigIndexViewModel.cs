/*
 * Hosts the configuration section: a side menu of pages grouped by category, and a content area
 * for the selected page. NavbarItems filters the menu by the current user each time it is read.
 * Setting CurrentItem makes the item navigate through this class's own INavigationService. That
 * service builds the page, runs its OnNavigatedTo, switches which page receives messages and sets
 * CurrentPage. A role change for the logged-in user raises NavbarItems again so the menu is
 * refiltered.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Main;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Config
{
    /// <summary>
    /// Navigation argument that asks the configuration section to open the page of the given view
    /// model type instead of the first visible one.
    /// </summary>
    public class ConfigNavigationRequest
    {
        public Type ViewModelType { get; }

        public ConfigNavigationRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }
    }

    public class ConfigIndexViewModel : ObservableObject, INavigationPage, INavigationService, IRecipient<UserRoleChangedMessage>
    {
        public string Title => "Configuración";
        public IconChar Icon => IconChar.Gear;

        private readonly List<INavbarItem> navbarItems = new List<INavbarItem>();

        public IReadOnlyList<INavbarItem> NavbarItems => navbarItems
            .Where(item => item.IsAuthorizedToSee())
            .ToList();

        private INavbarItem? currentItem;
        public INavbarItem? CurrentItem
        {
            get => currentItem;
            set
            {
                // A null or unauthorized selection is ignored without any message, and the current
                // page stays.
                if (value is not null && value.IsAuthorizedToSee())
                {
                    SetProperty(ref currentItem, value);
                    // Navigate runs even when SetProperty reports no change, so selecting the same
                    // item again reloads its page.
                    currentItem.Navigate(this);
                }
            }
        }

        private INavigationPage? currentPage;

        public INavigationPage? CurrentPage
        {
            get => currentPage;
            private set => SetProperty(ref currentPage, value);
        }

        public NavigationRoutingMode RoutingMode { get; set; }

        public ConfigIndexViewModel()
        {
            // Registers through the messenger's weak references, so a role change refreshes the
            // menu without keeping this view model alive.
            WeakReferenceMessenger.Default.RegisterAll(this);

            AddItem<ConfigInterfaceViewModel>();
            // The interface page has no category. Only this item and the assigned cash register
            // item carry an admin-only policy; all the others pass null.
            AddItem<ConfigBusinessViewModel>("General", (User user) => user.IsAdmin);
            AddItem<ConfigDatabaseViewModel>("General");
            AddItem<ConfigUsersViewModel>("General");
            AddItem<ConfigWorkstationsViewModel>("General");
            AddItem<ConfigCashRegistersViewModel>("Trámites");
            AddItem<ConfigAssignedCashRegisterViewModel>("Trámites", (User user) => user.IsAdmin);
            AddItem<ConfigProductsViewModel>("Trámites");
            AddItem<ConfigCompetencesViewModel>("Trámites");
            AddItem<ConfigOperationKindsViewModel>("Trámites");
            AddItem<ConfigBanksViewModel>("Administrativo");
            AddItem<ConfigExpensesViewModel>("Administrativo");
            AddItem<ConfigPaymentMethodsViewModel>("Administrativo");
            AddItem<ConfigSuppliersViewModel>("Administrativo");
        }

        private void AddItem<TPage>(string category = "", Predicate<User>? policy = null) where TPage : class, INavigationPage
        {
            // The page is resolved or built here only to read its Title and Icon. Navigate
            // resolves it again later, so this may not be the instance that is shown.
            var page = ActivatorUtilities.GetServiceOrCreateInstance<TPage>(Ioc.Default);
            this.navbarItems.Add(new NavbarItemViewModel<TPage>(page.Title, page.Icon, policy, category));
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            var argument = e.Argument;

            if (argument is ConfigNavigationRequest request)
            {
                // A request for a type with no menu item throws instead of falling back to the
                // first page.
                this.CurrentItem = navbarItems.FirstOrDefault(x => x.IsForPage(request.ViewModelType))
                    ?? throw new ArgumentException($"Could not find a navigation item for the type {request.ViewModelType.Name}.");
            }

            if (this.CurrentItem is null)
            {
                // Falls back to the first visible item. First throws if the user may see no item
                // at all.
                this.CurrentItem = this.NavbarItems.First();
            }
            else
            {
                // The remembered item navigates again so its page runs OnNavigatedTo once more.
                this.currentItem.Navigate(this);
            }
        }

        TViewModel INavigationService.Navigate<TViewModel>(object? argument, NavigationRoutingMode? routingMode)
        {
            var viewModel = ActivatorUtilities.GetServiceOrCreateInstance<TViewModel>(Ioc.Default);
            var e = new NavigationEvent(argument);
            // OnNavigatedTo runs before the page becomes current, so the page can stop the
            // navigation through the event.
            viewModel.OnNavigatedTo(e);
            if (e.NavigationWasPrevented)
            {
                // A stopped navigation leaves CurrentPage and the message activation unchanged,
                // and returns null for reference types.
                return default!;
            }
            // As on the main window's tabs, the page shown listens to messages and the one it
            // replaces stops.
            if (this.CurrentPage is ObservableRecipient previous)
            {
                previous.IsActive = false;
            }
            if (viewModel is ObservableRecipient recipient)
            {
                recipient.IsActive = true;
            }
            this.CurrentPage = viewModel;
            return viewModel;
        }

        public void Close(INavigationPage page, bool? result = null)
        {
            // it is not meant to be closed.
        }

        public void Receive(UserRoleChangedMessage message)
        {
            // Only a role change of the logged-in user matters here, because the menu is filtered
            // for that user.
            if (Auth.UserId() == message.User.Id)
            {
                OnPropertyChanged("NavbarItems");
            }
        }
    }
}
