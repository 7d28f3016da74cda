/*
 * Turns a failed navigation into an exception. NavigateOrFail passes the argument and routing mode
 * to Navigate unchanged, and if Navigate returns null it throws InvalidOperationException naming
 * the requested page type.
 */
using System;

namespace Velvelio.App.Navigation
{
    public static class NavigationServiceExtensions
    {
        public static T NavigateOrFail<T>(this INavigationService navigationService, object argument = null, NavigationRoutingMode? routingMode = null) where T : class, INavigationPage
        {
            var page = navigationService.Navigate<T>(argument, routingMode);
            if(page == null)
            {
                throw new InvalidOperationException("Could not navigate to page " + typeof(T).Name);
            }
            return page;
        }
    }
}
