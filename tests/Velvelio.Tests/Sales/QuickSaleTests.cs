/*
 * Tests for the quick sale panel on the main view. The panel picks a product, a price and
 * optionally a payment method, then either saves the sale itself or hands the values to the full
 * sale form. Each time IsQuickSaleOpen is set, the test reads QuickSaleViewModel again, and each
 * path through the panel closes it.
 */
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.NewSale;
using Velvelio.App.ViewModels.NewSale.Payments;
using Xunit;

namespace Velvelio.Tests.Sales
{
    public class QuickSaleTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void QuickSalesByCardOrCashOpenTheCreatedSaleOrTheFullForm(string engine)
        {
            using var app = new TestApp();
            var shop = new Shop(app, engine);
            shop.Main.IsQuickSaleOpen = true;
            var quick = shop.Main.QuickSaleViewModel;
            quick.SelectProductCommand.Execute(quick.ProductsList.Single());
            quick.Reference = "aa111bb";
            // Saving is refused until a price is set.
            Assert.False(quick.SaveCommand.CanExecute(null));
            quick.Price = 500;
            // The methods list holds an entry with a null Value, hence the ?., and the card is
            // chosen by id.
            quick.SelectedPaymentMethod = quick.PaymentMethodsList.Single(p => p.Value?.Id == shop.Card.Id);
            quick.SaveCommand.Execute(null);

            var sale = Sale.Find(quick.CreatedSale.Model.Id);
            Assert.Equal(("AA111BB", SalePaymentType.PaymentMethod, 500m), (sale.Reference, Assert.Single(sale.SalePayments).Type, sale.Amount));
            // The sale takes one unit, leaving a stock of 9, and the card's account receives the
            // 500.
            Assert.Equal((9, 500m), (Product.Find(shop.Product.Id).Stock, shop.Balance(shop.Card.AccountId)));
            Assert.False(quick.StaysOpen);
            quick.OpenCreatedSaleCommand.Execute(null);
            Assert.Equal(sale.Id, Assert.IsType<SaleDetailsViewModel>(shop.Main.SelectedTab.Page).ViewModel.Model.Id);
            Assert.False(shop.Main.IsQuickSaleOpen);

            // Cash is the first choice.
            shop.Main.IsQuickSaleOpen = true;
            quick = shop.Main.QuickSaleViewModel;
            quick.SelectedProduct = quick.ProductsList.Single();
            quick.Price = 300;
            // With no method chosen, the sale is paid in cash.
            quick.SaveCommand.Execute(null);
            Assert.Equal(SalePaymentType.Cash, Assert.Single(quick.CreatedSale.Model.SalePayments).Type);
            Assert.Equal(300m, shop.Balance(shop.Register.CashAccountId));
            // Quick edit opens the sale's details with its edit form already open.
            quick.QuickEditCreatedSaleCommand.Execute(null);
            Assert.NotNull(Assert.IsType<SaleDetailsViewModel>(shop.Main.SelectedTab.Page).EditForm);

            shop.Main.IsQuickSaleOpen = true;
            quick = shop.Main.QuickSaleViewModel;
            quick.SelectedProduct = quick.ProductsList.Single();
            quick.Price = 200;
            quick.IsNewVehicle = true;
            // The full form receives the price as its line total and as the cash payment, along
            // with the new-vehicle flag, so it can be saved right away.
            quick.OpenFullSaleCommand.Execute(null);
            var form = Assert.IsType<SaleEditViewModel>(shop.Main.SelectedTab.Page);
            Assert.Equal((200m, 200m, true), (form.LinesTable.Total, ((PaymentsTableViewModel)form.MoneyTable).CashPayment.Amount, form.GeneralInfo.IsNewVehicle));
            Assert.True(form.SaveCommand.CanExecute(null));
            Assert.False(shop.Main.IsQuickSaleOpen);

            // Paid by card, the full sale opens balanced with nothing in cash.
            shop.Main.IsQuickSaleOpen = true;
            quick = shop.Main.QuickSaleViewModel;
            quick.SelectedProduct = quick.ProductsList.Single();
            quick.Price = 4200;
            quick.SelectedPaymentMethod = quick.PaymentMethodsList.Single(p => p.Value?.Id == shop.Card.Id);
            quick.OpenFullSaleCommand.Execute(null);
            var payments = (PaymentsTableViewModel)((SaleEditViewModel)shop.Main.SelectedTab.Page).MoneyTable;
            Assert.Equal((0m, 4200m), (payments.CashPayment.Amount, payments.Total));
        }
    }
}
