using Velvelio.App.Models;

namespace Velvelio.App.Migrations
{
    /// <summary>
    /// Creates the system accounts the program books against. Runs after the migrations on every
    /// connect, so it only adds what is missing.
    /// </summary>
    public class SeedDatabase
    {
        public void Execute()
        {
            Account.GetAdjustmentsAccount();
            Account.GetCashDifferencesAccount();
            Account.GetIncomeAccount();
        }
    }
}
