/*
 * Builds the fixed list of navbar entries and keeps the selection in step with navigation in both
 * directions. Choosing an entry navigates through the navigation service, and each
 * SelectedPageChangedMessage moves the highlight to the entry for the page being shown. Entries
 * are filtered per user by their visibility rule each time the list is read. A role change for the
 * logged-in user makes bindings read the list again.
 */
using System;
using System.Collections.Generic;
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
using FontAwesome.Sharp;

namespace Velvelio.App.ViewModels.Main
{
    public class NavbarViewModel : ObservableObject, IRecipient<SelectedPageChangedMessage>,
    IRecipient<UserRoleChangedMessage>
    {
        private INavbarItem? selectedNavBarItem;
        /// <summary>
        /// Recomputed on every read, so the filter reflects the user's current permissions.
        /// </summary>
        public IEnumerable<INavbarItem> NavbarItemsList => navbarItems.Where(item => item.IsAuthorizedToSee());
        public INavbarItem? SelectedNavbarItem
        {
            get => selectedNavBarItem;
            set
            {
                // Clearing the selection is allowed. A non-null entry the user may not see is
                // ignored and causes no navigation. Selecting the entry that is already selected
                // still navigates again, because Navigate runs even when SetProperty reports no
                // change.
                if (value == null)
                {
                    SetProperty(ref selectedNavBarItem, null);
                }
                else if (value != null && value.IsAuthorizedToSee())
                {
                    SetProperty(ref selectedNavBarItem, value);
                    selectedNavBarItem.Navigate(navigationService);
                }
            }
        }

        private readonly INavigationService navigationService;

        private readonly List<INavbarItem> navbarItems = new List<INavbarItem>();

        public NavbarViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            // Registers both message handlers on the default weak-reference messenger.
            WeakReferenceMessenger.Default.RegisterAll(this);

            // Items are stored in this order; Dashboard and Config have no category.
            AddItem<DashboardViewModel>();
            AddItem<ConfigIndexViewModel>();
            AddItem<SalesMasterViewModel>("Operaciones");
            AddItem<TransactionsMasterViewModel>("Operaciones");
            AddItem<CashClosuresMasterViewModel>("Operaciones");
            AddItem<ClientsMasterViewModel>("Operaciones");
            AddItem<DepositsMasterViewModel>("Operaciones");
            AddItem<DebtsMasterViewModel>("Operaciones");
            AddItem<ExpensesMasterViewModel>("Operaciones");
            // The only item with a visibility rule; all the others are shown to every user.
            AddItem<BusinessStatusViewModel>("Administrativo", _ => Auth.Can(GeneralPolicy.ViewBusinessStatus));
        }

        /// <summary>
        /// A page instance is created only to read its Title and Icon for the entry.
        /// </summary>
        private void AddItem<TPage>(string category = "", Predicate<User>? policy = null) where TPage : class, INavigationPage
        {
            TPage page = ActivatorUtilities.GetServiceOrCreateInstance<TPage>(Ioc.Default);
            navbarItems.Add(new NavbarItemViewModel<TPage>(page.Title, page.Icon, policy, category));
        }

        public void Receive(SelectedPageChangedMessage message)
        {
            foreach (INavbarItem item in navbarItems)
            {
                if (item.IsForPage(message.Page))
                {
                    // Writes the backing field directly instead of going through the setter, so
                    // highlighting the current page does not start another navigation. A page with
                    // no matching entry, or a null page, clears the highlight.
                    selectedNavBarItem = item;
                    OnPropertyChanged(nameof(SelectedNavbarItem));
                    return;
                }
            }
            selectedNavBarItem = null;
            OnPropertyChanged(nameof(SelectedNavbarItem));
        }

        public void Receive(UserRoleChangedMessage message)
        {
            // Messages about other users' roles are ignored.
            if (Auth.UserId() == message.User.Id)
            {
                // Actualizar el NavBar
                OnPropertyChanged(nameof(NavbarItemsList));
            }
        }
    }
}
