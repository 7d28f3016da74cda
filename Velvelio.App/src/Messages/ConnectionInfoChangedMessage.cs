/*
 * Message reporting a connection info change; the constructor takes the new value first, then the
 * old one.
 */
using Velvelio.App.Services;

namespace Velvelio.App.Messages
{
    public class ConnectionInfoChangedMessage
    {
        public ConnectionInfoChangedMessage(ConnectionInfo newValue, ConnectionInfo oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public ConnectionInfo NewValue { get; }
        public ConnectionInfo OldValue { get; }
    }
}
