/*
 * Carries a navigation argument plus a one-way flag: PreventNavigation sets NavigationWasPrevented
 * to true, and nothing in the class ever sets it back.
 */
namespace Velvelio.App.Navigation
{
    public class NavigationEvent
    {
        public NavigationEvent(object argument)
        {
            Argument = argument;
        }

        public object Argument { get;}
        public bool NavigationWasPrevented { get; private set; }

        public void PreventNavigation()
        {
            NavigationWasPrevented = true;
        }
    }
}
