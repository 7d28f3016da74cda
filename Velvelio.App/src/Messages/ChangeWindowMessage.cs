/*
 * Message asking for a window switch to the view model it carries.
 */
namespace Velvelio.App.Messages
{
    public class ChangeWindowMessage
    {
        public object ViewModel { get; }

        public ChangeWindowMessage(object viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
