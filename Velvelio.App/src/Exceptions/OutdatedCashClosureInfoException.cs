/*
 * Raised when the movements counted for a cash closure no longer match the stored ones. The user
 * text asks to refresh and retry.
 */
using Velvelio.App.Models;
using System.Collections.Generic;

namespace Velvelio.App.Exceptions
{
    class OutdatedCashClosureInfoException : VelvelioException
    {
        /// <summary>
        /// Both id lists start empty, and the constructor leaves them that way.
        /// </summary>
        public IList<long> ExpectedMovementIds { get; set; } = new List<long>();
        public IList<long> ActualMovementIds { get; set; } = new List<long>();

        public OutdatedCashClosureInfoException() : base("The number of expected transactions do not match the number of transactions in the database")
        {
        }

        public override string GetUserFriendlyMessage()
        {
            return "Se agregaron nuevas transacciones que influyen en el conteo de la caja mientras se estaba completando el formulario. Por favor, refresca la pantalla, verifique nuevamente todos los datos e intente nuevamente.";
        }
    }
}
