/*
 * Shared base for payment entries: an abstract amount, plus a missing amount that
 * AddMissingAmountCommand folds into it. Derived classes must call OnAmountChanged after changing
 * Amount, because the ignored, valid and empty flags and the command's state all depend on it.
 * Setting MissingAmount raises its own dependents.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public abstract class PaymentBaseViewModel : ObservableValidator
    {
        private decimal missingAmount;

        public PaymentBaseViewModel()
        {
            AddMissingAmountCommand = new RelayCommand(AddMissingAmount, () => CanAddMissingAmount);
        }

        void AddMissingAmount()
        {
            // Adding and then zeroing moves the shortfall into this entry; a negative missing
            // amount subtracts the excess instead.
            this.Amount += MissingAmount;
            this.MissingAmount = 0;
        }
        
        public IRelayCommand AddMissingAmountCommand { get; }

        public abstract decimal Amount { get; set; }

        protected void OnAmountChanged()
        {
            OnPropertyChanged(nameof(IsIgnored));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(IsEmpty));

            OnPropertyChanged(nameof(CanAddMissingAmount));
            OnPropertyChanged(nameof(MissingAmountIsPositive));
            OnPropertyChanged(nameof(MissingAmountTooltipText));

            this.AddMissingAmountCommand.NotifyCanExecuteChanged();
        }

        public decimal MissingAmount
        {
            get => missingAmount;
            set
            {
                // Clamped so that applying it can't push Amount below zero: with Amount 30, -50
                // becomes -30, and adding it leaves 0.
                if (value<0 && value < -Amount )
                    value = -Amount;

                if (SetProperty(ref missingAmount, value))
                {
                    OnPropertyChanged(nameof(CanAddMissingAmount));
                    OnPropertyChanged(nameof(MissingAmountIsPositive));
                    OnPropertyChanged(nameof(MissingAmountTooltipText));
                    this.AddMissingAmountCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public bool MissingAmountIsPositive => MissingAmount > 0;

        /// <summary>
        /// An empty entry never takes the missing amount, so the command stays disabled for it.
        /// </summary>
        public bool CanAddMissingAmount => MissingAmount != 0 && !IsEmpty;

        public string MissingAmountTooltipText
        {
            get
            {
                if (MissingAmount == 0) return "";
                if (MissingAmount > 0) return $"Agregar faltante ({MissingAmount})";
                else return $"Restar excedente ({-MissingAmount})";
            }
        }

        public virtual bool IsIgnored => Amount == 0;
        /// <summary>
        /// Null marks an entry with nothing to judge; otherwise it reports whether validation
        /// errors are absent.
        /// </summary>
        public bool? IsValid => IsIgnored ? null : !HasErrors;
        public virtual bool IsEmpty => Amount == 0;
    }
}
