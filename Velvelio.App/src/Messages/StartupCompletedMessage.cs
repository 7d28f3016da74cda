/*
 * Message with no payload, signalling that startup has completed.
 */
namespace Velvelio.App.Messages
{
    public class StartupCompletedMessage
    {
        public StartupCompletedMessage()
        {
        }
    }
}
