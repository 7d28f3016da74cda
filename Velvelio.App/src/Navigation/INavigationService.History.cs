/*
 * Declares the history-facing side of the navigation service: flags for whether back and forward
 * moves are possible, the back, forward and home moves, events for page changes and for a pending
 * navigation whose HandledEventArgs a handler can mark handled, and a generic Navigate that
 * returns the opened page.
 */
using System;
using System.ComponentModel;

namespace Velvelio.App.Navigation
{
    public interface INavigationService
    {
        bool CanNavigateBack { get; }
        bool CanNavigateForward { get; }

        event Action<object> CurrentPageChanged;
        event Action<INavigationPage, INavigationPage> LastOpenedPageChanged;

        event EventHandler<HandledEventArgs> Navigating;

        INavigationPage LastOpenedPage { get; }
        INavigationPage Current { get; }

        void NavigateBack();
        void NavigateForward();
        void NavigateHome();

        T Navigate<T>(object argument, NavigationRoutingMode? routingMode = null) where T : class, INavigationPage;
    }
}
