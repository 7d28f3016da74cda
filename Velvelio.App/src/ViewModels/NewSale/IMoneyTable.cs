/*
 * Table of amounts with a total and an error flag that writes its entries into a SaleBuilder.
 */
using Velvelio.App.Builders;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.NewSale
{
    public interface IMoneyTable
    {
        decimal Total { get;  }
        bool HasErrors { get; }

        void FillSaleBuilder(SaleBuilder builder);
    }
}
