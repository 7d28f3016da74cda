/*
 * Payment option for paying with new debt; each line that chooses it gets its own
 * PaymentDebtDetails bound to the sale context.
 */
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentDebtOption : IPaymentOption, IEquatable<IPaymentOption>
    {
        public string Label => "Pago a deuda";
        public IconChar Icon => IconChar.WeightHanging;

        private readonly ISaleContext saleContext;

        public PaymentDebtOption(ISaleContext saleContext)
        {
            this.saleContext = saleContext;
        }

        public IPaymentDetails ToLineDetails(PaymentViewModel lineViewModel)
        {
            return new PaymentDebtDetails(this, lineViewModel, saleContext);
        }

        /// <summary>
        /// Every PaymentDebtOption equals every other, which keeps the constant hash code
        /// consistent with equality.
        /// </summary>
        public bool Equals(IPaymentOption other)
        {
            return other is PaymentDebtOption;
        }

        public override bool Equals(object obj)
        {
            return obj is PaymentDebtOption;
        }

        public override int GetHashCode()
        {
            return 1;
        }
    }
}
