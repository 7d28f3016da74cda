/*
 * Shows a banner when the paid amount differs from what is owed and lets the user settle the
 * difference through the cash payment. A positive MissingAmount is still owed, a negative one is a
 * surplus.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.ViewModels.NewSale.Payments;

namespace Velvelio.App.ViewModels.NewSale {
    public class MissingAmountBannerViewModel : ObservableObject {

        private decimal missingAmount;

        private readonly CashPaymentViewModel cashPayment;

        /// <summary>
        /// The C format uses the current culture's currency.
        /// </summary>
        public string MessageText => MissingAmount switch
        {
            0 => "",
            > 0 => $"Faltan {MissingAmount:C}. ¿Agregarlos en efectivo?",
            _ => $"Sobran {-MissingAmount:C}"
        };

        public string ButtonText => MissingAmount switch
        {
            0  => "",
            > 0 => "Agregarlos",
            _ => ""
        };

        public IRelayCommand AddMissingAmountCommand { get; }

        /// <summary>
        /// A surplus can be removed only if cash covers it: cash 100 with MissingAmount -30 gives
        /// 70, allowed; cash 20 gives -10, not allowed.
        /// </summary>
        public bool CanAddMissingAmount => MissingAmount switch {
            0 => false,
            > 0 => true,
            < 0 when cashPayment.Amount + MissingAmount >= 0 => true,
            _ => false
        };

        public MissingAmountBannerViewModel(CashPaymentViewModel cashPayment) {
            this.cashPayment = cashPayment;
            AddMissingAmountCommand = new RelayCommand(AddMissingAmount);
        }

        public decimal MissingAmount {
            get => missingAmount;
            set {
                if (SetProperty(ref missingAmount, value)) {
                    OnPropertyChanged(nameof(MessageText));
                    OnPropertyChanged(nameof(ButtonText));
                    OnPropertyChanged(nameof(CanAddMissingAmount));
                    AddMissingAmountCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private void AddMissingAmount() {
            // A negative amount lowers cash, e.g. 100 + (-30) = 70; the banner then resets to
            // zero.
            cashPayment.Amount += MissingAmount;
            MissingAmount = 0m;
        }
    }
}
