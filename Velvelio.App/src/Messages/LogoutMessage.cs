/*
 * Message announcing that a user logged out, carrying that user.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Messages
{
    public class LogoutMessage
    {
        public User User { get; }

        public LogoutMessage(User user)
        {
            User = user;
        }
    }
}
