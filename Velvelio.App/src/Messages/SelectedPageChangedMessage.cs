/*
 * Message announcing that the selected navigation page changed, carrying the new page.
 */
using Velvelio.App.Navigation;

namespace Velvelio.App.Messages
{
    public class SelectedPageChangedMessage
    {
        public INavigationPage Page { get; }

        public SelectedPageChangedMessage(INavigationPage page)
        {
            Page = page;
        }
    }
}
