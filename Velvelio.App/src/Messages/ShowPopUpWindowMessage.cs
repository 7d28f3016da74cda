/*
 * Message asking to show a pop-up window for the view model it carries.
 */
namespace Velvelio.App.Messages
{
    public class ShowPopUpWindowMessage
    {
        public object ViewModel { get; }

        public ShowPopUpWindowMessage(object viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
