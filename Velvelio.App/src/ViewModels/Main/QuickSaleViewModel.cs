/*
 * Records a quick sale of one product with a single payment of the same amount, booked to the
 * current cash register. OnNavigatedTo must run first: it cancels navigation when no register is
 * current, and otherwise loads products and payment options with cash placed first and
 * preselected. Input setters re-raise StaysOpen and refresh SaveCommand. Save builds the sale
 * through SaleBuilder, sends a notification and keeps the result in CreatedSale. The other
 * commands open the full editor with the current inputs, or open the created sale's details or
 * quick edit, and then close the form through Closed.
 */
using FontAwesome.Sharp;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.NewSale;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Velvelio.App.ViewModels.Main
{
    public class QuickSaleViewModel : ObservableObject, INavigationPage
    {
        public event EventHandler<FormClosedEventArgs>? Closed;

        public IEnumerable<ProductViewModel> ProductsList { get; private set; } = new List<ProductViewModel>();

        public IEnumerable<PaymentOption> PaymentMethodsList { get; private set; } = new List<PaymentOption>();

        /// <summary>
        /// Holds the name of the current register, set in OnNavigatedTo and shown in
        /// CashRegisterTooltip.
        /// </summary>
        public string CashRegister { get; private set; } = "";

        PaymentOption? selectedPaymentMethod;
        ProductViewModel? selectedProduct;
        decimal price;

        public IRelayCommand CancelCommand { get; }
        public IRelayCommand SaveCommand { get; }

        public string Title => "Trámite rápido";
        public FontAwesome.Sharp.IconChar Icon => FontAwesome.Sharp.IconChar.Bolt;

        public QuickSaleViewModel()
        {
            CancelCommand = new RelayCommand(Close);
            // CanSave is the CanExecute check. The setters of SelectedProduct, Price and Reference
            // call NotifyCanExecuteChanged so that the button follows their changes.
            SaveCommand = new RelayCommand(Save, () => CanSave);
            ToggleIsNewVehicleCommand = new RelayCommand(() => IsNewVehicle = !IsNewVehicle);
            SelectProductCommand = new RelayCommand<ProductViewModel>(SelectProduct);
            OpenFullSaleCommand = new RelayCommand(OpenFullSale);
            OpenCreatedSaleCommand = new RelayCommand(OpenCreatedSale);
            QuickEditCreatedSaleCommand = new RelayCommand(QuickEditCreatedSale);
        }

        /// <summary>
        /// Moving away from the first option, which is the default, makes StaysOpen true.
        /// </summary>
        public PaymentOption? SelectedPaymentMethod { get => selectedPaymentMethod; set { if (SetProperty(ref selectedPaymentMethod, value)) OnPropertyChanged(nameof(StaysOpen)); } }
        public IRelayCommand OpenFullSaleCommand { get; }
        public ProductViewModel? SelectedProduct { get => selectedProduct; set { if (SetProperty(ref selectedProduct, value)) { OnPropertyChanged(nameof(StaysOpen)); SaveCommand.NotifyCanExecuteChanged(); } } }
        public decimal Price { get => price; set { if (SetProperty(ref price, value)) { OnPropertyChanged(nameof(StaysOpen)); SaveCommand.NotifyCanExecuteChanged(); } } }

        public IRelayCommand<ProductViewModel?> SelectProductCommand { get; }

        string reference = "";

        /// <summary>
        /// Stores the text uppercased, so "abc123" is kept as "ABC123". The change check compares
        /// the uppercased value, so retyping the same text in another case raises nothing.
        /// </summary>
        public string Reference { get => reference; set { if (SetProperty(ref reference, value.ToUpper())) { OnPropertyChanged(nameof(StaysOpen)); SaveCommand.NotifyCanExecuteChanged(); } } }

        public IRelayCommand ToggleIsNewVehicleCommand { get; private set; }
        /// <summary>
        /// Shows "Referencia" for a new vehicle and "Dominio" otherwise.
        /// </summary>
        public string ReferenceLabel => (IsNewVehicle) ? "Referencia" : "Dominio";
        bool isNewVehicle;
        public bool IsNewVehicle { get => isNewVehicle; set { if (SetProperty(ref isNewVehicle, value)) OnPropertyChanged(nameof(ReferenceLabel)); } }
        public string CashRegisterTooltip => $"Este trámite impactará en {CashRegister}";
        public SaleViewModel? CreatedSale { get; private set; }

        public IRelayCommand OpenCreatedSaleCommand { get; }
        public IRelayCommand QuickEditCreatedSaleCommand { get; }

        void SelectProduct(ProductViewModel? product) => SelectedProduct = product;

        void Close() => Closed?.Invoke(this, new(false));

        void Save()
        {
            // This repeats the command's check because Save can also be called directly.
            if (!CanSave) return;

            // Relies on the register found in OnNavigatedTo still being current.
            var cashRegister = Velvelio.App.Models.CashRegister.GetCurrent()!;

            // The builder sends through BatchedMessenger, so its messages wait until FlushMessages
            // runs below.
            var builder = new SaleBuilder(BatchedMessenger.Default)
            {
                Reference = Reference,
                IsNewVehicle = IsNewVehicle,
                CashRegister = cashRegister,
            };

            // The single line and the single payment both use Price, so the payment covers the
            // full sale.
            builder.AddSaleLine(SaleLineInfo.ForProduct(SelectedProduct!.Model, Price));

            var paymentMethod = SelectedPaymentMethod!.Value;
            // The cash option carries a null Value, so this case chooses a cash payment.
            if (paymentMethod != null)
                builder.AddPayment(SalePaymentInfo.ForPaymentMethod(paymentMethod, Price));
            else
                builder.AddPayment(SalePaymentInfo.ForCash(Price));

            var newSale = builder.Create();
            // Queued with the builder's messages, so all of them are delivered together by the
            // flush.
            BatchedMessenger.Default.Send(new NotificationMessage("El trámite se guardó correctamente"));
            BatchedMessenger.Default.FlushMessages();

            // A non-null CreatedSale makes StaysOpen false from here on.
            CreatedSale = new(newSale);
            OnPropertyChanged(nameof(CreatedSale));
            OnPropertyChanged(nameof(StaysOpen));
        }

        public bool CanSave
        {
            get
            {
                if (SelectedProduct == null) return false;
                if (SelectedPaymentMethod == null) return false;
                // Only a price of zero blocks saving.
                if (Price == 0) return false;
                return true;
            }
        }

        /// <summary>
        /// True while the user has entered anything beyond the defaults and no sale exists yet. For
        /// example, price 150 with no product gives true, and any state after a save gives false.
        /// </summary>
        public bool StaysOpen
        {
            get
            {
                if (CreatedSale != null) return false;

                if (SelectedProduct != null) return true;
                // Records compare by value, so this checks against the default cash option.
                if (SelectedPaymentMethod != PaymentMethodsList.First()) return true;
                if (Price != 0) return true;
                if (!String.IsNullOrWhiteSpace(Reference)) return true;

                return false;
            }
        }

        /// <summary>
        /// A null Value stands for cash.
        /// </summary>
        public record PaymentOption(string Name, IconChar Icon, PaymentMethod? Value = null);

        public void OnNavigatedTo(NavigationEvent e)
        {
            var cashRegister = Velvelio.App.Models.CashRegister.GetCurrent();

            if (cashRegister == null)
            {
                // Navigation is cancelled before any list is loaded, so both lists stay empty.
                e.PreventNavigation();
                return;
            }

            ProductsList = Product.All()
                .OrderBy(p => p.Name)
                .Select(p => new ProductViewModel(p))
                .ToList();

            CashRegister = cashRegister.Name;

            // Prepend puts cash first, and First then selects it as the default.
            PaymentMethodsList = PaymentMethod.All()
                .OrderBy(pm => pm.Name)
                .Select(pm => new PaymentOption(pm.Name, IconChar.CreditCard, pm))
                .Prepend(new("Efectivo", IconChar.CashRegister))
                .ToList();

            SelectedPaymentMethod = PaymentMethodsList.First();
        }

        void OpenFullSale()
        {
            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();

            // Carries the current inputs even when they are incomplete. Product may be null here.
            var request = new SaleEditViewModel.QuickSaleRequest
            {
                Product = SelectedProduct?.Model,
                Price = Price,
                PaymentMethod = SelectedPaymentMethod!.Value,
                Reference = Reference,
                IsNewVehicle = IsNewVehicle
            };

            // The full editor opens in a new tab, and this form closes afterwards.
            navigationService.Navigate<SaleEditViewModel>(request, NavigationRoutingMode.NewTab);

            Close();
        }

        void OpenCreatedSale()
        {
            if (CreatedSale == null) return;

            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();

            navigationService.Navigate<SaleDetailsViewModel>(CreatedSale.Model, NavigationRoutingMode.NewTab);

            Close();
        }

        void QuickEditCreatedSale()
        {
            if (CreatedSale == null) return;

            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();

            // NavigateOrFail returns the details view model, so its QuickEditCommand can run right
            // after it opens.
            var detailsModel = navigationService.NavigateOrFail<SaleDetailsViewModel>(CreatedSale.Model, NavigationRoutingMode.NewTab);
            detailsModel.QuickEditCommand.Execute(null);

            Close();
        }
    }
}
