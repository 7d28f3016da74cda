/*
 * Raised when a transaction cannot be voided because some of its debts or deposits are used
 * elsewhere. It keeps the transaction and both lists, and GetUserFriendlyMessage builds a Spanish
 * explanation that names each blocking account.
 */
using Velvelio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvelio.App.Exceptions
{
    class CannotVoidTransactionWithInvalidAccountsException : VelvelioException
    {
        public Transaction Transaction { get; }

        public IEnumerable<Debt> InvalidDebts { get; }

        public IEnumerable<Deposit> InvalidDeposits { get; }

        public CannotVoidTransactionWithInvalidAccountsException(Transaction transaction, IEnumerable<Debt> invalidDebts, IEnumerable<Deposit> invalidDeposits) : base("Cannot void transaction with invalid accounts")
        {
            Transaction = transaction;
            InvalidDebts = invalidDebts;
            InvalidDeposits = invalidDeposits;
        }

        /// <summary>
        /// The subject wording depends on whether the transaction is a sale, and the intro then
        /// names debts, deposits or both. Every debt is listed before every deposit: each entry
        /// gives the account name, then a note to void the dependent operations first. Example: one
        /// debt and two deposits give the combined intro and three entries.
        /// </summary>
        public override string GetUserFriendlyMessage()
        {
            StringBuilder message = new StringBuilder();

            if (Transaction.Type == TransactionType.Sale)
            {
                message.Append("El trámite ");
            }
            else
            {
                message.Append("La transacción ");
            }

            message.Append("no puede ser anulada ya que utiliza ");

            // The copies are used only for counting; the loops below enumerate the stored
            // sequences a second time.
            var debtsList = InvalidDebts.ToList();
            var depositsList = InvalidDeposits.ToList();

            if (debtsList.Count > 0 && depositsList.Count > 0)
            {
                message.Append("las siguientes deudas y depósitos: ");
            }
            else if (debtsList.Count > 0)
            {
                message.Append("las siguientes deudas: ");
            }
            else if (depositsList.Count > 0)
            {
                message.Append("los siguientes depósitos: ");
            }
            
            // With both lists empty, no intro phrase is added and the sentence ends after the
            // verb.
            message.AppendLine();

            foreach (Debt debt in InvalidDebts)
            {
                message.AppendLine();
                message.AppendLine("  \u2060— " + debt.Account.Name);
                message.AppendLine("Esta deuda ya está siendo utilizada en otros trámites o transacciones. Por favor, anule primero todos los trámites o transacciones que utilicen esta deuda.");
            }

            foreach (Deposit deposit in InvalidDeposits)
            {
                message.AppendLine();
                message.AppendLine("  \u2060— " + deposit.Account.Name);
                message.AppendLine("Este depósito ya está siendo utilizado en otros trámites o transacciones. Por favor, anule primero todas los trámites o transacciones que utilicen este depósito.");
            }

            return message.ToString();
        }
    }
}
