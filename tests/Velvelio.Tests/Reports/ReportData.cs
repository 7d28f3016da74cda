using Velvelio.App.Builders;
using Velvelio.App.Models;

namespace Velvelio.Tests.Reports
{
    /// <summary>
    /// Data the report tests start from, made through the program's models and builders.
    /// </summary>
    internal static class ReportData
    {
        public static Product NewProduct(string supplierName = "Registro automotor", decimal supplierBalance = 0)
        {
            var supplier = Supplier.CreateNewModel(supplierName, SettlementPeriod.Monthly, supplierBalance);
            var product = new Product { Name = "Transferencia", SupplierId = supplier.Id };
            product.Save();
            return product;
        }

        /// <summary>
        /// A sale of the product at the register, paid in cash and, if given, with a payment method.
        /// </summary>
        public static Sale NewSale(CashRegister cashRegister, Product product, decimal cash,
            PaymentMethod paymentMethod = null, decimal other = 0, Client client = null, decimal debt = 0)
        {
            var builder = new SaleBuilder { CashRegister = cashRegister, Reference = "AB123", Client = client };
            builder.AddSaleLine(SaleLineInfo.ForProduct(product, cash + other + debt));
            if (cash > 0) builder.AddPayment(SalePaymentInfo.ForCash(cash));
            if (other > 0) builder.AddPayment(SalePaymentInfo.ForPaymentMethod(paymentMethod, other));
            if (debt > 0) builder.AddPayment(SalePaymentInfo.ForNewDebt(debt));
            return builder.Create();
        }

        /// <summary>
        /// A simple transaction moving the amount from one account to another.
        /// </summary>
        public static Transaction Move(Account from, Account to, decimal amount, TransactionType type = TransactionType.Other,
            DateTime? date = null)
        {
            var builder = new TransactionBuilder { Type = type, Description = "Movimiento de prueba", TransactionDate = date };
            builder.AddMovement(from, -amount);
            builder.AddMovement(to, amount);
            return builder.Create();
        }
    }
}
