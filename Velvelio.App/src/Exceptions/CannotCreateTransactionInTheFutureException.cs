/*
 * Raised for a transaction dated in the future, with an English base message and Spanish user
 * text.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Exceptions
{
    class CannotCreateTransactionInTheFutureException : VelvelioException
    {
        public CannotCreateTransactionInTheFutureException() : base("Cannot create a transaction in the future")
        {
        }

        public override string GetUserFriendlyMessage()
        {
            return "No se puede crear una transacción en el futuro";
        }
    }
}
