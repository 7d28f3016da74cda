using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.Navigation
{
    /// <summary>
    /// A tab holding a stack of pages; Page is the top one. Popping the last page raises TabEmpty.
    /// </summary>
    public class NavigationTab : ObservableObject
    {
        private readonly Stack<HistoryItem> pages = new();

        public event EventHandler TabEmpty;

        public NavigationTab(INavigationPage page, object? argument)
        {
            PushPage(page, argument);
        }

        public INavigationPage Page => pages.Count > 0 ? pages.Peek().Page : null;

        public int Count => pages.Count;

        /// <summary>
        /// A page pushed over another listens to messages until it is popped, like a tab's first
        /// page, which MainViewModel turns on when the tab is added; a popped page stops.
        /// </summary>
        public void PushPage(INavigationPage page, object? argument)
        {
            if (pages.Count > 0 && page is ObservableRecipient recipient)
            {
                recipient.IsActive = true;
            }
            pages.Push(new HistoryItem(page, argument));
            OnPagesChanged();
        }

        public void PopPage()
        {
            if (pages.Count == 0)
            {
                return;
            }

            if (pages.Pop().Page is ObservableRecipient recipient)
            {
                recipient.IsActive = false;
            }
            OnPagesChanged();

            if (pages.Count == 0)
            {
                TabEmpty?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnPagesChanged()
        {
            OnPropertyChanged(nameof(Page));
            OnPropertyChanged(nameof(Count));
        }
    }
}
