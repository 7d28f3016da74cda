/*
 * Raised when a transaction cannot be voided because it belongs to a cash closure, with Spanish
 * user text.
 */
namespace Velvelio.App.Exceptions
{
    public class CannotVoidTransactionInCashClosureException : VelvelioException
    {
        public CannotVoidTransactionInCashClosureException() : base("The transaction cannot be canceled since it is inside a CashClosure") { }

        public override string GetUserFriendlyMessage()
        {
            return "No se puede anular la transacción ya que la transacción forma parte de un cierre de caja.";
        }
    }
}
