/*
 * Navbar entry that checks whether the user may see it, navigates, and matches pages by instance
 * or by type.
 */
using System;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.Main
{
    public interface INavbarItem
    {
        bool IsAuthorizedToSee();
        void Navigate(INavigationService navigationService);
        bool IsForPage(INavigationPage page);
        bool IsForPage(Type pageType);

        string Name { get; }
        FontAwesome.Sharp.IconChar Icon { get; }
        string? Category { get; }
    }
}
