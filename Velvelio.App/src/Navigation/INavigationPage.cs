/*
 * Contract for a navigable page: a title, an icon, and a callback receiving the navigation event.
 */
using FontAwesome.Sharp;

namespace Velvelio.App.Navigation
{
    public interface INavigationPage
    {
        public string Title { get; }

        public IconChar Icon { get; }

        public void OnNavigatedTo(NavigationEvent e);
    }
}
