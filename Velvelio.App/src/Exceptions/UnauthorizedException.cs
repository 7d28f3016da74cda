/*
 * Raised when the user lacks permission for an action, with a Spanish user-facing message.
 */
namespace Velvelio.App.Exceptions;

public class UnauthorizedException : VelvelioException
{
    public UnauthorizedException() : base("You do not have permisson to perform that action")
    {
    }

    public override string GetUserFriendlyMessage()
    {
        return "No tienes los permisos necesarios para realizar esta acción.";
    }
}
