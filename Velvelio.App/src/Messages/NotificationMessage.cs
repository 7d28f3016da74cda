/*
 * Message carrying notification text in a public, mutable field.
 */
namespace Velvelio.App.Messages
{
    public class NotificationMessage
    {
        public string Text;

        public NotificationMessage(string text)
        {
            Text = text;
        }
    }
}
