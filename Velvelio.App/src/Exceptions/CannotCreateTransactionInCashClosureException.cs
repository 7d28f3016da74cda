/*
 * Raised when a new transaction would move money in a cash register already closed for the period
 * of its date. It carries an English base message and Spanish text for the user.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Exceptions
{
    class CannotCreateTransactionInCashClosureException : VelvelioException
    {
        public CannotCreateTransactionInCashClosureException() : base("Cannot create transaction because one of their movements impacts in a cash register that was already closed in the period of the transaction date.")
        {
        }

        public override string GetUserFriendlyMessage()
        {
            return "No se puede crear la transacción porque uno de sus movimientos impactaría en una caja que ya fue cerrada en el periodo indicado en la fecha de la transacción.";
        }
    }
}
