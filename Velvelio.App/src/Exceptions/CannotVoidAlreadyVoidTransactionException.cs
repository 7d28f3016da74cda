/*
 * Raised when voiding a transaction that is already voided. Both messages cite its id and the id
 * of the transaction that voided it.
 */
using Velvelio.App.Models;
using System;

namespace Velvelio.App.Exceptions
{
    [Serializable]
    class CannotVoidAlreadyVoidTransactionException : VelvelioException
    {
        public Transaction Transaction { get; }

        /// <summary>
        /// The transaction must not be null, since its fields are read while the base message is
        /// built.
        /// </summary>
        public CannotVoidAlreadyVoidTransactionException(Transaction transaction)
            : base(string.Format("Cannot void this transaction #{0} because it is already voided by the transaction #{1}.", transaction.Id, transaction.VoidedByTransactionId))
        {
            Transaction = transaction;
        }

        public override string GetUserFriendlyMessage()
        {
            return string.Format("No se puede anular la transacción #{0} ya que ya fue anulada por medio de la transacción #{1}.", Transaction.Id, Transaction.VoidedByTransactionId);
        }
    }
}
