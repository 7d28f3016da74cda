/*
 * One row of the sale, holding the chosen option, its details object and a price, with validation.
 * Setting Option asks the option for new details and replaces the old ones, disposing them. The
 * details then validate the price, and changes in their errors feed back into this row's price
 * validation. Pin state is saved to user preferences. Computed flags such as IsIgnored, IsEmpty
 * and SortingOrder are raised again whenever the price, the details or the pin change. A row with
 * no option or with a zero price is skipped when the sale is built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class LineViewModel : ObservableValidator, IDisposable
    {
        private ILineDetails details;
        public ILineDetails Details
        {
            get => details;
            set
            {
                var old = details;
                // The old details are captured before SetProperty so they can be unhooked and
                // disposed; disposing a debt row's details releases its debt.
                if (SetProperty(ref details, value))
                {
                    if (old != null)
                    {
                        old.ErrorsChanged -= Details_ErrorsChanged;
                        old.Dispose();
                    }
                    if (value != null)
                    {
                        value.ErrorsChanged += Details_ErrorsChanged;
                    }
                    // All properties are revalidated because both the option rule and the price
                    // rule depend on the details.
                    ValidateAllProperties();
                    OnPropertyChanged(nameof(Option));
                    OnPropertyChanged(nameof(IsValid));
                    OnPropertyChanged(nameof(IsEmpty));
                    OnPropertyChanged(nameof(IsIgnored));
                    OnPropertyChanged(nameof(CanDelete));
                    OnPropertyChanged(nameof(PinToolTipText));
                    OnPropertyChanged(nameof(SortingOrder));
                    OnPropertyChanged(nameof(SortingLabel));
                }
            }
        }

        private void Details_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // The details' own errors change, for example when their debt is cleared, so the price
            // rule runs again.
            ValidateProperty(Price, nameof(Price));
            OnPropertyChanged(nameof(IsValid));
        }

        [CustomValidation(typeof(LineViewModel), nameof(OptionValidation))]
        public ILineOption Option
        {
            get => details?.Option;
            set
            {
                // This compares interface references, so a new option object for the same product
                // still builds fresh details.
                if(Option != value)
                {
                    this.Details = value?.ToLineDetails(this);
                }
            }
        }
        
        public string PinToolTipText => "Fijar " + Option?.Label + " en la parte superior";

        private decimal price = 0m;
        [CustomValidation(typeof(LineViewModel), nameof(PriceValidation))]
        public decimal Price
        {
            get => price;
            set
            {
                if(SetProperty(ref price, value))
                {
                    // All properties are revalidated because the option rule also reads the price.
                    ValidateAllProperties();
                    OnPropertyChanged(nameof(IsValid));
                    OnPropertyChanged(nameof(IsIgnored));
                    OnPropertyChanged(nameof(IsEmpty));
                    OnPropertyChanged(nameof(CanDelete));
                    OnPropertyChanged(nameof(SortingOrder));
                }
            }
        }

        private bool isPinned = false;
        public bool IsPinned
        {
            get => isPinned;
            set
            {
                // A row without an option can't be pinned; the assignment is silently ignored.
                if (Option == null)
                    return;
                if(SetProperty(ref isPinned, value))
                {
                    // The option stores the new state in the preferences in its own way, by
                    // product id or by the debt-payment flag.
                    SharedValue.UpdateUserPreferences(prefs => Option.SavePinnedState(prefs, value));
                    ValidateAllProperties();
                    OnPropertyChanged(nameof(IsValid));
                    OnPropertyChanged(nameof(CanDelete));
                    OnPropertyChanged(nameof(SortingOrder));
                    OnPropertyChanged(nameof(SortingLabel));
                }
            }
        }

        private static int globalCounter = 0;
        private readonly int internalOrderingId = globalCounter++;
        /// <summary>
        /// Pinned rows sort first, filled rows next in creation order, and empty rows last; for
        /// example, the third row created (internal id 2) with a price sorts at 10002. The counter
        /// is static and shared by every row.
        /// </summary>
        public int SortingOrder => IsPinned ? 0 : (!IsEmpty ? 10000 + internalOrderingId : 20000);
        public string SortingLabel => IsPinned ? (Option?.Label ?? "") : "";

        public bool CanDelete => !IsEmpty && !IsPinned;

        /// <summary>
        /// For example, an option with price 0, or a price with no option, is skipped when the sale
        /// is built.
        /// </summary>
        public bool IsIgnored => Option == null || Price == 0;

        /// <summary>
        /// Null means the row is not checked, as distinct from invalid.
        /// </summary>
        public bool? IsValid => IsIgnored ? null : !HasErrors;
        public bool IsEmpty => Option == null && Price == 0;


        public void FillSaleBuilder(SaleBuilder builder)
        {
            if (IsIgnored)
                return;
            if (Details == null)
                throw new VelvelioException("Debe seleccionar un producto para cada línea.");
            if (Price == 0m)
                throw new VelvelioException("Debe indicar un precio para cada línea.");

            Details.FillSaleBuilder(builder);
        }

        public void Dispose() => Details?.Dispose();

        public bool Validate()
        {
            // The previous error state, compared only to detect a change.
            var hadErrors = HasErrors;
            ValidateAllProperties();
            // IsValid is raised only when the error state flips.
            if (hadErrors != HasErrors)
            {
                OnPropertyChanged(nameof(IsValid));
            }
            return !HasErrors;
        }

        public static ValidationResult PriceValidation(object value, ValidationContext context)
        {
            var line = (LineViewModel)context.ObjectInstance;
            // An ignored row never has a price error; otherwise the details decide.
            if (line.IsIgnored)
                return ValidationResult.Success;
            return line.Details?.ValidatePrice((decimal)value);
        }

        public static ValidationResult OptionValidation(object value, ValidationContext context)
        {
            var line = (LineViewModel)context.ObjectInstance;
            // A price with no option is the only case this rule rejects, for example a price of
            // 100 with no option chosen.
            if (line.Option == null && line.Price != decimal.Zero)
            {
                return new ValidationResult("Debes seleccionar un producto.");
            }
            return ValidationResult.Success;
        }
    }
}
