using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Forms;
using Velvelio.App.ViewModels.Hub;
using Xunit;

namespace Velvelio.Tests.Hub
{
    /// <summary>
    /// Steps the hub tests share: opening an operation from the hub as the user does, making a
    /// bank through its form, and reading back transactions and balances.
    /// </summary>
    internal static class HubSteps
    {
        /// <summary>
        /// The main window as it comes up after startup, with its first page open.
        /// </summary>
        public static void Start(TestApp app, string engine)
        {
            app.StartMain(engine).InitializeFirstPage();
        }

        public static T Open<T>(TestApp app, string option) where T : class
        {
            var hub = app.Main.Navigate<HubIndexViewModel>();
            hub.OpenOptionCommand.Execute(hub.Options.Single(o => o.Name == option));
            return Assert.IsType<T>(app.Main.SelectedTab.Page);
        }

        public static Bank NewBank(TestApp app, string name, decimal balance)
        {
            var form = app.Main.Navigate<BankFormViewModel>();
            form.Name = name;
            form.DesiredBalance = balance;
            form.SaveCommand.Execute(null);
            return Bank.Where("Name", name).First();
        }

        /// <summary>
        /// A transaction between two accounts posted through the program's builder.
        /// </summary>
        public static Transaction Post(DateTime date, Account from, Account to, decimal amount, string description = null, TransactionType type = TransactionType.Other)
        {
            return new TransactionBuilder { TransactionDate = date, Description = description, Type = type }
                .AddMovement(from, -amount).AddMovement(to, amount).Create();
        }

        /// <summary>
        /// The latest transaction of the type has exactly these movements, in order.
        /// </summary>
        public static Transaction AssertMovements(TransactionType type, params (Account Account, decimal Amount)[] expected)
        {
            var transaction = Transaction.Where("Type", type).OrderByDesc("Id").First();
            var movements = transaction.Movements.OrderBy(m => m.MovementNumber).Select(m => (m.AccountId, m.Amount)).ToList();
            Assert.Equal(expected.Select(e => (e.Account.Id, e.Amount)), movements);
            return transaction;
        }

        public static void AssertBalances(params (Account Account, decimal Balance)[] expected)
        {
            Assert.Equal(expected.Select(e => e.Balance), expected.Select(e => e.Account.GetCurrentBalance()));
        }
    }
}
