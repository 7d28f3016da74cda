/*
 * Message announcing that a user logged in, carrying that user.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Messages
{
    public class LoginMessage
    {
        public User User { get; }

        public LoginMessage(User user)
        {
            User = user;
        }
    }
}
