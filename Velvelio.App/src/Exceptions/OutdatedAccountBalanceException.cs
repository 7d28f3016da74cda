/*
 * Raised when an account balance differs from the one a form expected, keeping the account and
 * both amounts. The user text names the account and asks to verify and retry.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Exceptions
{
    class OutdatedAccountBalanceException : VelvelioException
    {
        public Account Account { get; set; }
        public decimal ExpectedAccountBalance { get; set; }
        public decimal CurrentAccountBalance { get; set; }

        public OutdatedAccountBalanceException(Account account, decimal expected, decimal current) : base("The current account balance does not match what the expected current account balance")
        {
            Account = account;
            ExpectedAccountBalance = expected;
            CurrentAccountBalance = current;
        }

        public override string GetUserFriendlyMessage()
        {
            // Account must be set, since its name is read here.
            return "El saldo de la cuenta " + Account.Name + " cambió mientras usted completaba el formulario. Por favor verifique nuevamente que los datos sean correctos y vuelva a intentarlo";
        }
    }
}
