/*
 * Wraps one stored payment method as a selectable payment option whose label is the method's name.
 * Each line that picks it gets its own details object bound to that method.
 */
using FontAwesome.Sharp;
using Velvelio.App.Builders;
using Velvelio.App.Models;
using System;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentPaymentMethodOption : IPaymentOption, IEquatable<IPaymentOption>
    {
        public PaymentMethod PaymentMethod { get; }
        public string Label => PaymentMethod.Name;
        public IconChar Icon => IconChar.CreditCard;

        public PaymentPaymentMethodOption(PaymentMethod paymentMethod)
        {
            PaymentMethod = paymentMethod;
        }

        public IPaymentDetails ToLineDetails(PaymentViewModel lineViewModel)
            => new PaymentPaymentMethodDetails(this, lineViewModel, PaymentMethod);

        /// <summary>
        /// Options built separately for the same method compare equal through PaymentMethod.Equals,
        /// and the hash uses the method's Id.
        /// </summary>
        public bool Equals(IPaymentOption other)
            => other is PaymentPaymentMethodOption op && PaymentMethod.Equals(op.PaymentMethod);

        public override bool Equals(object obj)
            => obj is PaymentPaymentMethodOption op && PaymentMethod.Equals(op.PaymentMethod);
        public override int GetHashCode() => PaymentMethod.Id.GetHashCode();
    }
}
