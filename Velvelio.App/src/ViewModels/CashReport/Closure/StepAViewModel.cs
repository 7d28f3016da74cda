/*
 * First closing step, where the cash in the register is counted. CurrentAmount (the count) and
 * DifferenceAmount (its gap from the expected total) are two views of one figure, kept so that
 * expected total plus difference equals the count. Editing either one writes the other's backing
 * field directly, and the two boolean flags let the view flip the difference's sign between
 * missing and surplus. Validate checks that the count is non-negative and that the identity still
 * holds, reporting the latter through ErrorMessage.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Collections;

namespace Velvelio.App.ViewModels.CashReport.Closure
{
    public class StepAViewModel : ObservableValidator, IStep
    {
        private readonly CashCloseTabViewModel parent;
        private string errorMessage = string.Empty;
        private decimal differenceAmount;
        private decimal currentAmount;
        
        public string Title => "Conteo de efectivo";
        
        public bool DifferenceIsMissing
        {
            get => differenceAmount < 0;
            set
            {
                // Only a true value acts, so a difference of 50 becomes -50; clearing the flag, or
                // flipping a zero difference, changes nothing.
                if (value)
                {
                    DifferenceAmount = -Math.Abs(DifferenceAmount);
                }
            }
        }
        
        public bool DifferenceIsSurplus
        {
            get => differenceAmount > 0;
            set
            {
                if (value)
                {
                    DifferenceAmount = Math.Abs(DifferenceAmount);
                }
            }
        }
        
        public decimal DifferenceAmount
        {
            get => differenceAmount;
            set
            {
                var oldAmount = differenceAmount;
                
                if (SetProperty(ref differenceAmount, value))
                {
                    // Flag notifications are raised only when the sign changes: going from -50 to
                    // -30 raises none, going from -50 to 20 raises both.
                    if (Math.Sign(oldAmount) != Math.Sign(value))
                    {
                        OnPropertyChanged(nameof(DifferenceIsMissing));
                        OnPropertyChanged(nameof(DifferenceIsSurplus));
                    }

                    // Writes the count's field directly so the CurrentAmount setter is not
                    // re-entered; with an expected total of 1000, a difference of -50 gives a
                    // count of 950, which is then validated.
                    SetProperty(ref currentAmount, parent.TotalCashAmount + value, true, nameof(CurrentAmount));

                    ErrorMessage = "";
                }
            }
        }
        
        [CustomValidation(typeof(StepAViewModel), nameof(ValidateAmount))]
        [Display(Name = "Importe en efectivo actual")]
        public decimal CurrentAmount
        {
            get => currentAmount;
            set
            {
                // Negative counts are ignored rather than stored; with an expected total of 1000,
                // entering 950 sets the difference to -50 and marks it as missing.
                if (value >= 0 && SetProperty(ref currentAmount, value, true))
                {
                    SetProperty(ref differenceAmount, value - parent.TotalCashAmount, nameof(DifferenceAmount));
                    OnPropertyChanged(nameof(DifferenceIsMissing));
                    OnPropertyChanged(nameof(DifferenceIsSurplus));
                    ErrorMessage = "";
                }
            }
        }

        public StepAViewModel(CashCloseTabViewModel parent)
        {
            this.parent = parent;

            // Starting the count at the expected total makes the difference zero.
            CurrentAmount = parent.TotalCashAmount;
            DifferenceAmount = 0m;
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        public bool Validate()
        {
            ValidateAllProperties();

            if (HasErrors)
            {
                return false;
            }

            if (parent.TotalCashAmount + DifferenceAmount != CurrentAmount)
            {
                ErrorMessage =
                    "El importe contado actual más las diferencias de caja debe ser igual al monto contado por ZenroVel";
                return false;
            }

            return true;
        }

        public void OnStepShown()
        {
        }

        public static ValidationResult? ValidateAmount(decimal currentAmount, ValidationContext context)
        {
            if (currentAmount < 0)
            {
                return new ValidationResult($"El {context.DisplayName} debe ser positivo");
            }
            
            return ValidationResult.Success;
        }
    }
}
