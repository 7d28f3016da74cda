/*
 * Describes one navbar entry tied to a page type: its label, icon and category, a visibility rule
 * checked against the logged-in user, and navigation to that page through the navigation service.
 * IsForPage lets the navbar map the page being shown back to its entry by exact type.
 */
using System;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Main
{
    public class NavbarItemViewModel<TPage> : INavbarItem where TPage : class, INavigationPage
    {
        public string Name { get; }
        public IconChar Icon { get; }
        public string Category { get; }
        private readonly Predicate<User>? policy;

        public NavbarItemViewModel(string name, IconChar icon, Predicate<User>? policy = null, string category = "")
        {
            Name = name;
            Icon = icon;
            // A missing rule becomes one that always allows, so every entry created without a
            // policy is visible.
            this.policy = policy ?? (_ => true);
            Category = category;
        }

        public bool IsAuthorizedToSee() 
        {
            if (policy == null)
            {
                return true;
            }
            return policy(Auth.User());
        }

        // Se invoca al seleccionar el item en el NavbarViewModel
        public void Navigate(INavigationService navigationService)
        {
            navigationService.Navigate<TPage>();
        }

        public bool IsForPage(INavigationPage page)
        {
            // Exact type match, so a subclass of TPage does not match; a null page yields false.
            return page?.GetType() == typeof(TPage);
        }

        public bool IsForPage(Type pageType)
        {
            return pageType == typeof(TPage);
        }
    }
}
