/*
 * Wraps one sale line for display. It exposes the line's price, its product or debt, and a label
 * and icon chosen by line type. It also has a command that opens the matching details view through
 * the navigation service taken from the default IoC container. The parent SaleViewModel is either
 * passed in or built the first time Sale is read.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Details;
using System;

namespace Velvelio.App.ViewModels.Entities
{
    public class SaleLineViewModel : EntityViewModel<SaleLine>
    {
        /// <summary>
        /// Holds the parent passed to the constructor, or null until Sale first builds one from
        /// Model.Sale.
        /// </summary>
        private SaleViewModel sale;

        public string DisplayId => Model.Movement.DisplayId;
        public bool PriceIsNegative => Price < 0;
        public decimal Price => Model.Price;
        public Product Product => Model.Product;
        public SaleLineType Type => Model.Type;
        public Debt Debt => Model.Debt;

        /// <summary>
        /// Any type other than Product is labelled as a debt payment and reads Debt.DisplayId, so
        /// such lines need Debt loaded.
        /// </summary>
        public string Label => this.Type switch
        {
            SaleLineType.Product => Product.Name,
            _ => $"Pago de deuda {Debt.DisplayId}",
        };
        public IconChar Icon => this.Type switch
        {
            SaleLineType.Product => IconChar.ShoppingCart,
            _ => IconChar.WeightHanging,
        };
        public AccountViewModel Account { get; }
        public IRelayCommand OpenDetailsCommand { get; }

        /// <summary>
        /// SaleViewModel creates its lines without a parent, so for those lines the first read
        /// builds a separate SaleViewModel and keeps it.
        /// </summary>
        public SaleViewModel Sale => sale ??= new SaleViewModel(this.Model.Sale);

        public SaleLineViewModel(SaleLine model, SaleViewModel sale = null) : base(model)
        {
            this.sale = sale;
            this.Account = new AccountViewModel(model.Movement.Account);
            this.OpenDetailsCommand = new RelayCommand(OpenDetails);
        }
        public SaleLineViewModel(SaleLine model, Sale sale) : this(model, new SaleViewModel(sale))
        {
            
        }

        private void OpenDetails()
        {
            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();
            // Product lines open the product details; every other type opens the debt details,
            // mirroring the label choice above.
            switch (Type)
            {
                case SaleLineType.Product:
                    navigationService.Navigate<ProductDetailsViewModel>(Product);
                    break;
                default:
                    navigationService.Navigate<DebtDetailsViewModel>(Debt);
                    break;
            }
        }
    }
}
