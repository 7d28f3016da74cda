/*
 * Payment-line details for a plain payment method. They validate the line's amount and, when it is
 * valid, add a payment for that method to the sale builder.
 */
using Velvelio.App.Builders;
using System.ComponentModel.DataAnnotations;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentPaymentMethodDetails : FullyObservableValidator, IPaymentDetails
    {
        public IPaymentOption Option { get; }
        public PaymentViewModel Line { get; }
        public Models.PaymentMethod PaymentMethod { get; }
        public PaymentPaymentMethodDetails(IPaymentOption option, PaymentViewModel line, Models.PaymentMethod paymentMethod)
        {
            Option = option;
            Line = line;
            PaymentMethod = paymentMethod;
        }

        /// <summary>
        /// RevalidateAndThrowIfInvalid throws before anything is added, so an invalid line never
        /// reaches the builder.
        /// </summary>
        public void FillSaleBuilder(SaleBuilder builder)
        {
            RevalidateAndThrowIfInvalid();
            builder.AddPayment(SalePaymentInfo.ForPaymentMethod(PaymentMethod, Line.Amount));
        }

        protected override ValidationResult GetValidationResult() => ValidatePrice(Line.Amount);
        /// <summary>
        /// Rejects zero and negative amounts, and the message picks its word accordingly: -5 gives
        /// "negativo" and 0 gives "cero".
        /// </summary>
        public ValidationResult ValidatePrice(decimal price)
        {
            if (price <= 0)
            {
                return new ValidationResult($"El monto a pagar no puede ser {(price < 0 ? "negativo" : "cero")}.");
            }
            return ValidationResult.Success;
        }

        public void Dispose()
        {
        }
    }
}
