/*
 * Payment-line details for charging the line's amount as new debt. It listens to the sale
 * context's ClientChanged event to re-announce Client, and Dispose removes that subscription, so
 * it must be disposed when the line is dropped. Validation and FillSaleBuilder both read the
 * amount from the owning line.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using Velvelio.App.ViewModels.Entities;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentDebtDetails : FullyObservableValidator, IPaymentDetails, INotifyDataErrorInfo, IDisposable
    {
        public PaymentDebtDetails(IPaymentOption option, PaymentViewModel line, ISaleContext saleContext)
        {
            Option = option;
            Line = line;
            this.saleContext = saleContext;

            this.saleContext.ClientChanged += Context_ClientChanged;
        }

        private void Context_ClientChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Client));
        }

        public IPaymentOption Option { get; }
        public PaymentViewModel Line { get; }
        /// <summary>
        /// Read through the sale context, so it reflects the client currently chosen on the sale.
        /// </summary>
        public ClientViewModel? Client => saleContext.Client;
        
        private readonly ISaleContext saleContext;

        public void FillSaleBuilder(SaleBuilder builder)
        {
            this.RevalidateAndThrowIfInvalid();
            builder.AddPayment(SalePaymentInfo.ForNewDebt(Line.Amount));
        }

        protected override ValidationResult? GetValidationResult()
        {
            return ValidatePrice(Line.Amount);
        }

        public ValidationResult? ValidatePrice(decimal price)
        {
            // Only a strictly positive amount passes; 0 and -10 each get their own message.
            if (price > 0)
                return ValidationResult.Success;
            else if (price < 0)
                return new ValidationResult("La deuda no puede ser negativa.");
            else
                return new ValidationResult("La deuda no puede ser cero.");
        }

        public void Dispose()
        {
            this.saleContext.ClientChanged -= Context_ClientChanged;
        }
    }
}
