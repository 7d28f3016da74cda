/*
 * Describes one sale line before it is saved: its type, its price, its product or debt, and the
 * account whose movement it posts to. Instances come only from the factory methods.
 */
using System;
using Velvelio.App.Models;

namespace Velvelio.App.Builders
{
    public class SaleLineInfo
    {
        private SaleLineInfo()
        {
        }

        public SaleLineType Type { get; private init; }

        public decimal Price { get; private init; }

        public Account Account { get; private init; } = null!;

        public Product? Product { get; private init; }

        public Debt? Debt { get; private init; }

        /// <summary>
        /// The line posts to the product supplier's account.
        /// </summary>
        public static SaleLineInfo ForProduct(Product product, decimal price)
        {
            return new SaleLineInfo
            {
                Type = SaleLineType.Product,
                Account = product.Supplier.Account,
                Price = price,
                Product = product,
            };
        }

        public static SaleLineInfo ForDebtPayment(Debt debt, decimal price)
        {
            return new SaleLineInfo
            {
                Type = SaleLineType.DebtPayment,
                Account = debt.Account,
                Price = price,
                Debt = debt,
            };
        }

        /// <summary>
        /// Builds the opposite of a saved line: the price is negated, the account comes from the
        /// line's movement, and Debt is kept only for debt-payment lines.
        /// </summary>
        public static SaleLineInfo ForReverseSale(SaleLine saleLine)
        {
            var debt = saleLine.Type == SaleLineType.DebtPayment ? saleLine.Debt : null;

            return new SaleLineInfo
            {
                Type = saleLine.Type,
                Account = saleLine.Movement.Account,
                Price = -saleLine.Price,
                Product = saleLine.Product,
                Debt = debt,
            };
        }
    }
}
