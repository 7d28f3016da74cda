/*
 * Per-line details for a sale that validate a price, report data errors, write into a SaleBuilder
 * and must be disposed.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Builders;
using Velvelio.App.ViewModels.NewSale.Payments;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public interface ILineDetails : INotifyDataErrorInfo, IDisposable
    {
        ILineOption Option { get; }

        /// <summary>
        /// A null result means the price is valid, since ValidationResult.Success is null.
        /// </summary>
        ValidationResult? ValidatePrice(decimal price);

        void FillSaleBuilder(SaleBuilder builder);
    }
}
