/*
 * A single non-cash payment line holding an amount and a details object produced by the chosen
 * payment option; the option itself is read back from those details. Swapping the option replaces
 * and disposes the previous details, moves error notifications to the new ones and re-raises every
 * derived property. Amount validation is delegated to the details. Lines without an option or
 * without an amount count as ignored and are skipped when the sale is built.
 */
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    /// <summary>
    /// La linea de venta, expuesta a la vista.
    /// </summary>
    public class PaymentViewModel : PaymentBaseViewModel, IDisposable
    {
        /// <summary>
        /// Shared by all lines and bumped on each construction, so the ids follow creation order.
        /// </summary>
        private static int globalCounter;
        /// <summary>
        /// Numero de orden global, usado para conservar el orden de la linea
        /// si se ordena por <see cref="SortingOrder"/>
        /// </summary>
        private readonly int internalOrderingId = globalCounter++;

        public PaymentViewModel()
        {
        }

        /// <summary>
        /// The only backing state for both Details and Option.
        /// </summary>
        private IPaymentDetails details;
        [Display(Name = "Método de pago")]
        [CustomValidation(typeof(PaymentViewModel), nameof(OptionValidation))]
        public IPaymentOption Option
        {
            get => details?.Option;
            set
            {
                // != on the interface compares references, so assigning a different but equal
                // option object still rebuilds the details.
                if (Option != value)
                {
                    Details = value != null ? value.ToLineDetails(this) : null;
                }
            }
        }

        /// <summary>
        /// The line owns its details: the replaced object is unsubscribed and disposed, so it must
        /// not be reused elsewhere.
        /// </summary>
        public IPaymentDetails Details
        {
            get => details;
            set
            {
                IPaymentDetails originalDetails = details;
                if (SetProperty(ref details, value))
                {
                    if (originalDetails != null)
                    {
                        originalDetails.ErrorsChanged -= Details_ErrorsChanged;
                        originalDetails.Dispose();
                    }
                    if (value != null)
                    {
                        value.ErrorsChanged += Details_ErrorsChanged;
                    }

                    OnPropertyChanged(nameof(Option));
                    // Validation runs before the notifications so that IsValid and the other
                    // dependents read fresh errors.
                    ValidateAllProperties();
                    OnPropertyChanged(nameof(IsIgnored));
                    OnPropertyChanged(nameof(IsValid));
                    OnPropertyChanged(nameof(IsEmpty));
                    OnPropertyChanged(nameof(CanDelete));
                    OnPropertyChanged(nameof(SortingOrder));
                    OnPropertyChanged(nameof(CanAddMissingAmount));
                    OnPropertyChanged(nameof(MissingAmountIsPositive));
                    OnPropertyChanged(nameof(MissingAmountTooltipText));
                    AddMissingAmountCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The amount's validity comes from the details' ValidatePrice, so a change in their errors
        /// re-checks Amount.
        /// </summary>
        private void Details_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            ValidateProperty(Amount, nameof(Amount));
            OnPropertyChanged(nameof(IsValid));
        }

        public bool CanDelete
        {
            get => !IsEmpty;
        }

        /// <summary>
        /// An option with amount 0 is ignored but not empty. An amount of 50 with no option is also
        /// ignored and not empty. Only a line with neither set is empty.
        /// </summary>
        public override bool IsIgnored => Option == null || Amount == 0;
        public override bool IsEmpty => Option == null && Amount == 0;
        /// <summary>
        /// Empty lines sort last at 20000. Others use 10000 plus the creation id, e.g. the third
        /// line created gets 10002.
        /// </summary>
        public int SortingOrder => IsEmpty ? 20000 : 10000 + internalOrderingId;

        private decimal amount;

        [Display(Name = "Monto")]
        [CustomValidation(typeof(PaymentViewModel), nameof(AmountValidation))]
        public override decimal Amount
        {
            get => amount;
            set
            {
                // Negative input is clamped, e.g. -30 is stored as 0.
                value = Math.Max(0, value);
                if (SetProperty(ref amount, value))
                {
                    // Revalidates everything because OptionValidation depends on Amount.
                    ValidateAllProperties();
                    OnAmountChanged();
                    OnPropertyChanged(nameof(CanDelete));
                    OnPropertyChanged(nameof(SortingOrder));
                }
            }
        }

        public void FillSaleBuilder(SaleBuilder builder)
        {
            // Ignored lines contribute nothing to the sale.
            if (IsIgnored)
            {
                return;
            }
            if (Details == null)
            {
                throw new VelvelioException("Debe seleccionar un método de pago para cada línea.");
            }
            if (Amount == 0)
            {
                throw new VelvelioException("Debe indicar un monto para cada línea.");
            }
            Details.FillSaleBuilder(builder);
        }

        public bool Validate()
        {
            // Captures HasErrors before revalidation. The method returns true when no errors
            // remain.
            bool wasValid = HasErrors;
            ValidateAllProperties();
            // IsValid Should only change if HasErrors changed
            if (wasValid != HasErrors)
            {
                OnPropertyChanged(nameof(IsValid));
            }
            return !HasErrors;
        }

        /// <summary>
        /// The option is required only once an amount has been entered. The message uses the
        /// lowercased display name.
        /// </summary>
        public static ValidationResult OptionValidation(object value, ValidationContext context)
        {
            PaymentViewModel instance = (PaymentViewModel)context.ObjectInstance;
            if (value == null && instance.Amount != 0)
            {
                return new ValidationResult($"El {context.DisplayName.ToLower()} es requerido.");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Ignored lines pass, and otherwise the details judge the amount. With no details the
        /// result is null, which is the same as ValidationResult.Success.
        /// </summary>
        public static ValidationResult AmountValidation(object value, ValidationContext context)
        {
            PaymentViewModel instance = (PaymentViewModel)context.ObjectInstance;
            if (instance.IsIgnored)
            {
                return ValidationResult.Success;
            }
            return instance.Details?.ValidatePrice((decimal)value);
        }

        /// <summary>
        /// Releases the details owned by this line.
        /// </summary>
        public void Dispose()
        {
            Details?.Dispose();
        }
    }
}
