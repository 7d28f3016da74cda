/*
 * Raised when the cash register closed while a form was being filled in. The Spanish text asks the
 * user to refresh, recheck the data and retry.
 */
namespace Velvelio.App.Exceptions
{
    class CashRegisterAlreadyClosedException : VelvelioException
    {
        public CashRegisterAlreadyClosedException() : base("The cash registered was closed while the user was filling the form. Please refresh the page")
        {
        }

        public override string GetUserFriendlyMessage()
        {
            return "La caja ya fue cerrada mientras se estaba completando el formulario. Por favor, refresca la pantalla, verifique nuevamente todos los datos e intente nuevamente.";
        }
    }
}
