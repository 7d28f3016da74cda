/*
 * Holds the cash part of a sale's payments: the amount charged in cash, the cash the customer
 * handed over, and the change derived from the two. Both amounts are clamped at zero in their
 * setters. Every change re-announces the change, its validity flag and the exact-cash command's
 * state, so bound views stay in step. Amount changes also go through the base class's
 * OnAmountChanged, and FillSaleBuilder hands a non-zero cash amount plus the received cash to the
 * sale builder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class CashPaymentViewModel : PaymentBaseViewModel
    {
        private decimal cashReceivedAmount = decimal.Zero;
        private decimal amount = decimal.Zero;

        public IRelayCommand ExactCashCommand { get; }

        public CashPaymentViewModel()
        {
            // The command is enabled only while the received cash differs from the amount; both
            // setters re-query it after every change.
            ExactCashCommand = new RelayCommand(SetExactCash, 
                canExecute: () => Amount != CashReceivedAmount);
        }

        private void SetExactCash()
        {
            this.CashReceivedAmount = Amount;
        }

        [Display(Name = "Monto")]
        [CustomValidation(typeof(CashPaymentViewModel), nameof(AmountValidation))]
        public override decimal Amount
        {
            get => amount;
            set
            {
                // Negative input is stored as zero, e.g. -20 becomes 0.
                value = Math.Max(0, value);

                if (SetProperty(ref amount, value))
                {
                    // Amount is stored without validating, so every validated property is
                    // rechecked here before the notifications go out.
                    ValidateAllProperties();
                    OnAmountChanged();

                    OnPropertyChanged(nameof(CashChangeGivenAmount));
                    OnPropertyChanged(nameof(CashChangeGivenAmountIsInvalid));
                    OnPropertyChanged(nameof(IsChangeCalculatorVisible));
                    ExactCashCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public bool IsChangeCalculatorVisible => Amount > 0;

        [CustomValidation(typeof(CashPaymentViewModel), nameof(ReceivedAmountValidation))]
        public decimal CashReceivedAmount
        {
            get => cashReceivedAmount;
            set
            {
                value = Math.Max(0, value);

                if (SetProperty(ref cashReceivedAmount, value, validate: true))
                {
                    OnPropertyChanged(nameof(CashChangeGivenAmount));
                    OnPropertyChanged(nameof(CashChangeGivenAmountIsInvalid));
                    ExactCashCommand.NotifyCanExecuteChanged();
                }
            }
        }
        public decimal? CashChangeGivenAmount
        {
            get
            {
                // A received amount of zero means nothing was entered, so no change is shown; e.g.
                // amount 80 with 100 received gives 20, and with 50 received gives -30.
                if (CashReceivedAmount != 0)
                    return CashReceivedAmount - Amount;
                else
                    return null;
            }
        }

        /// <summary>
        /// True only for a negative change, that is, less cash received than charged; a null change
        /// compares as false.
        /// </summary>
        public bool CashChangeGivenAmountIsInvalid => CashChangeGivenAmount < 0 && CashChangeGivenAmount != null;

        public override bool IsEmpty => false;

        public static ValidationResult? AmountValidation(object? value, ValidationContext _)
        {
            if ((decimal)value! < 0)
                new ValidationResult("El monto no puede ser negativo.");

            return ValidationResult.Success;
        }
        public static ValidationResult? ReceivedAmountValidation(object? value, ValidationContext _)
        {
            if ((decimal)value! < 0)
                return new ValidationResult("El monto recibido no puede ser negativo.");

            return ValidationResult.Success;
        }

        public void FillSaleBuilder(SaleBuilder builder)
        {
            // A zero cash amount adds no payment and leaves the builder's received cash untouched.
            if (Amount != 0)
            {
                builder.AddPayment(SalePaymentInfo.ForCash(Amount));
                builder.CashReceivedAmount = CashReceivedAmount;
            }
        }
    }
}
