/*
 * Immutable pair of a navigation page and the argument it was opened with, both set once in the
 * constructor.
 */
namespace Velvelio.App.Navigation
{
    public class HistoryItem
    {
        public HistoryItem(INavigationPage page, object argument)
        {
            Page = page;
            Argument = argument;
        }

        public INavigationPage Page { get; }
        public object Argument { get; }
    }
}
