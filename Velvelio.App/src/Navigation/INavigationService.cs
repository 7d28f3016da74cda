/*
 * Declares a settable routing mode, a generic Navigate taking an optional argument and an optional
 * nullable routing mode, and Close with an optional result; NavigationRoutingMode chooses between
 * the same tab and a new tab.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.Navigation
{
    public interface INavigationService
    {
        NavigationRoutingMode RoutingMode { get; set; }

        TViewModel Navigate<TViewModel>(object? argument = null, NavigationRoutingMode? routingMode = null)
            where TViewModel : class, INavigationPage;

        void Close(INavigationPage page, bool? result = null);
    }

    public enum NavigationRoutingMode
    {
        SameTab,
        NewTab,
    }
}
