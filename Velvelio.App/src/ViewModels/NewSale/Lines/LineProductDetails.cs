/*
 * Holds the state of a product line: it keeps the chosen product, checks the line price, and adds
 * a product sale line to the builder. Its only price rule is that the price is not zero, so
 * negative prices pass.
 */
using System.ComponentModel.DataAnnotations;
using Velvelio.App.Builders;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class LineProductDetails : FullyObservableValidator, ILineDetails
    {
        public ILineOption Option { get; }
        public Product Product { get; }
        public LineViewModel Line { get; }

        public LineProductDetails(ILineOption option, LineViewModel line, Product product)
        {
            Option = option;
            Line = line;
            Product = product;
        }

        public void FillSaleBuilder(SaleBuilder builder)
        {
            RevalidateAndThrowIfInvalid();
            builder.AddSaleLine(SaleLineInfo.ForProduct(Product, Line.Price));
        }

        public ValidationResult? ValidatePrice(decimal price)
        {
            if (price == 0m)
                return new ValidationResult("El precio no puede ser cero.");
            return ValidationResult.Success;
        }

        protected override ValidationResult? GetValidationResult()
        {
            return ValidatePrice(this.Line.Price);
        }

        /// <summary>
        /// These details hold no subscriptions or claimed debts, so there is nothing to release.
        /// </summary>
        public void Dispose() { }
    }
}
