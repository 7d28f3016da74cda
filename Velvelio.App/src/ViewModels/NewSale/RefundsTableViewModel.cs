/*
 * Records whether a refund is paid in cash or by deposit. Total follows the sale context's
 * products total through its change event, and Mode decides which refund payment FillSaleBuilder
 * adds. Having no mode is the only error state, reported through HasErrors, ErrorMessage and
 * ErrorsChanged.
 */
using System;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.NewSale {
    public class RefundsTableViewModel : ObservableRecipient, IMoneyTable {
        public enum RefundMode { None, Cash, Deposit }

        private decimal total;
        private RefundMode mode;
        private readonly ISaleContext saleContext;

        public event EventHandler? TotalChanged;
        public event EventHandler? ErrorsChanged;

        public decimal Total {
            get => total;
            private set {
                if (SetProperty(ref total, value)) {
                    // TotalPositive is derived from Total, e.g. -250 becomes 250, so it is
                    // re-raised alongside.
                    OnPropertyChanged(nameof(TotalPositive));
                    TotalChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public decimal TotalPositive => Math.Abs(Total);

        public bool HasErrors => !string.IsNullOrEmpty(ErrorMessage);

        public string ErrorMessage => Mode switch {
            RefundMode.None => "Selecciona un modo de reembolso",
            _ => string.Empty
        };


        public RefundMode Mode {
            get => mode;
            set {
                // Every property computed from Mode is re-raised, and ErrorsChanged tells
                // listeners the error state may have flipped.
                if (SetProperty(ref mode, value)) {
                    OnPropertyChanged(nameof(HasErrors));
                    OnPropertyChanged(nameof(ErrorMessage));
                    OnPropertyChanged(nameof(IsCashModeSelected));
                    OnPropertyChanged(nameof(IsDepositModeSelected));
                    OnPropertyChanged(nameof(IsModeSelectorVisible));
                    ErrorsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IRelayCommand SelectCashModeCommand { get; }

        public IRelayCommand SelectDepositModeCommand { get; }

        public IRelayCommand DeselectMode { get; }


        public RefundsTableViewModel(ISaleContext saleContext) {
            this.saleContext = saleContext;

            SelectCashModeCommand = new RelayCommand(() => Mode = RefundMode.Cash);
            SelectDepositModeCommand = new RelayCommand(() => Mode = RefundMode.Deposit);
            DeselectMode = new RelayCommand(() => Mode = RefundMode.None);

            // From here on Total is overwritten whenever the products total changes.
            this.saleContext.ProductsTotalChanged += SaleContext_ProductsTotalChanged;
        }

        private void SaleContext_ProductsTotalChanged(object sender, EventArgs e) {
            Total = saleContext.ProductsTotal;
        }

        public void FillFromSale(Sale sale) {
            // If the sale holds several refund payments, the last one sets Mode and Total; other
            // payment types are ignored.
            foreach (var sp in sale.SalePayments) {
                if (sp.Type == SalePaymentType.CashRefund) {
                    Mode = RefundMode.Cash;
                    Total = sp.Amount;
                } else if (sp.Type == SalePaymentType.DepositRefund) {
                    Mode = RefundMode.Deposit;
                    Total = sp.Amount;
                }
            }
        }

        // For MVVM bindings
        public bool IsCashModeSelected => Mode == RefundMode.Cash;
        public bool IsDepositModeSelected => Mode == RefundMode.Deposit;
        /// <summary>
        /// The mode selector stays visible only until a mode is picked; DeselectMode brings it
        /// back.
        /// </summary>
        public bool IsModeSelectorVisible => Mode == RefundMode.None;

        public void FillSaleBuilder(SaleBuilder builder) {
            if (Mode == RefundMode.Cash) {
                // Refund payments take the absolute amount, so a Total of -250 records 250.
                builder.AddPayment(SalePaymentInfo.ForCashRefund(TotalPositive));
            } else if (Mode == RefundMode.Deposit) {
                builder.AddPayment(SalePaymentInfo.ForDepositRefund(TotalPositive));
            } else {
                // With no mode chosen the sale cannot be built, so building stops with a message
                // asking for a mode.
                throw new VelvelioException("Por favor selecciona un modo de reembolso");
            }
        }
    }
}
