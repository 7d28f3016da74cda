/*
 * Sets up, for sales tests, a started main window with one saved product, card payment method,
 * client, competence and operation kind. The constructor creates and saves each of them before any
 * helper is called. Debt, Deposit and Sell then create records through the app's builders, tied to
 * that client and the current cash register, and Balance reads an account back by id so amounts
 * can be compared.
 */
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Main;

namespace Velvelio.Tests.Sales
{
    /// <summary>
    /// The main window after startup with what sales need: a supplier's tracked product, a card,
    /// a client, a competence and an operation kind.
    /// </summary>
    internal sealed class Shop
    {
        public MainViewModel Main { get; }
        public CashRegister Register { get; }
        public Product Product { get; }
        public PaymentMethod Card { get; }
        public Client Client { get; }
        public Competence Competence { get; }
        public OperationKind OperationKind { get; }

        public Shop(TestApp app, string engine)
        {
            Main = app.StartMain(engine);
            // StartMain is what registers the workstation and ensures it has a cash register, so
            // this read has to come after it.
            Register = CashRegister.GetCurrent();
            var supplier = Supplier.CreateNewModel("Registro Automotor", SettlementPeriod.Monthly, 0);
            Product = new Product { Name = "Formulario 08", Stock = 10, SupplierId = supplier.Id };
            Product.Save();
            Card = PaymentMethod.CreateNewModel("Tarjeta", 0);
            Client = new Client { Name = "Ana Gómez" };
            Client.Save();
            Competence = new Competence { Name = "Registro 1" };
            Competence.Save();
            OperationKind = new OperationKind { Name = "Transferencia" };
            OperationKind.Save();
        }

        public Debt Debt(decimal amount, string reference = null)
            => new DebtBuilder { Amount = amount, Client = Client, Reference = reference }.Create();

        public Deposit Deposit(decimal amount)
            => new DepositBuilder { Amount = amount, Client = Client, CashRegister = Register }.Create();

        /// <summary>
        /// A saved sale of the product, paid in cash or by card.
        /// </summary>
        public Sale Sell(decimal price, string reference = null, PaymentMethod card = null, Client client = null, CashRegister register = null)
        {
            // A null register falls back to the shop's Register. A null client is passed on as is,
            // so a sale has no client unless one is given; Debt and Deposit always use the shop's
            // Client.
            var builder = new SaleBuilder { CashRegister = register ?? Register, Reference = reference, Client = client };
            builder.AddSaleLine(SaleLineInfo.ForProduct(Product, price));
            // The single payment always equals the single line's price, so each sale is paid in
            // full. With price 150 and no card this is one cash payment of 150; with a card, one
            // payment of 150 by that method.
            builder.AddPayment(card == null ? SalePaymentInfo.ForCash(price) : SalePaymentInfo.ForPaymentMethod(card, price));
            return builder.Create();
        }

        public decimal Balance(long accountId) => Account.Find(accountId).BalanceAmount;
    }
}
