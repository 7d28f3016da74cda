/*
 * Per-payment details that validate a price, expose data errors, write into a SaleBuilder and must
 * be disposed.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Builders;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public interface IPaymentDetails : INotifyDataErrorInfo, IDisposable
    {
        IPaymentOption Option { get; }

        /// <summary>
        /// A null result means the price is valid.
        /// </summary>
        ValidationResult? ValidatePrice(decimal price);

        void FillSaleBuilder(SaleBuilder builder);
    }
}
