/*
 * Selectable payment kind, with a label and icon, that creates payment details for a
 * PaymentViewModel.
 */
using System;
using FontAwesome.Sharp;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public interface IPaymentOption : IEquatable<IPaymentOption>
    {
        string Label { get; }
        IconChar Icon { get; }

        IPaymentDetails ToLineDetails(PaymentViewModel lineViewModel);
    }
}
