/*
 * Raised when voiding a cancellation transaction, since only original transactions may be voided.
 * The Spanish text says it was already used to cancel another.
 */
namespace Velvelio.App.Exceptions
{
    public class CannotVoidCancellationTransactionException : VelvelioException
    {
        public CannotVoidCancellationTransactionException() : base("A Cancellation transaction cannot be cancelled. Only original transactions can be cancelled.") { }

        public override string GetUserFriendlyMessage()
        {
            return "No se puede anular una transacción de cancelación. Esta transacción ya fue utilizada para cancelar a otra transacción, por lo que no puede ser anulada. Solo las transacciones originales pueden ser anuladas.";
        }
    }
}
