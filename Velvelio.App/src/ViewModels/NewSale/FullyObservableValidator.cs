/*
 * Base for view models that hold one whole-object ValidationResult computed by the derived
 * GetValidationResult. Derived setters call SetProperty with validate set, which recomputes
 * Result. The result is then published through INotifyDataErrorInfo, IValidatableObject and a
 * throwing check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Exceptions;

namespace Velvelio.App.ViewModels.NewSale {

    /// <summary>
    /// This class calls SetProperty when setting the result value, so that
    /// this.Result raises change notifications as normally expected.
    /// </summary>
    public abstract class FullyObservableValidator : ObservableObject,
        INotifyDataErrorInfo, IValidatableObject {

        private ValidationResult result = ValidationResult.Success;
        public ValidationResult Result {
            get => result;
            private set {
                if (SetProperty(ref result, value)) {
                    OnPropertyChanged(nameof(ErrorMessage));

                    // An empty property name reports the error as belonging to the whole object,
                    // matching GetErrors below.
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(string.Empty));
                }
            }
        }
        public string ErrorMessage => Result?.ErrorMessage ?? string.Empty;

        /// <summary>
        /// ValidationResult.Success is null, so a null Result counts as valid and ErrorMessage is
        /// then empty.
        /// </summary>
        public bool HasErrors => result != ValidationResult.Success;

        protected abstract ValidationResult GetValidationResult();

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public bool SetProperty<T>(ref T backingStore, T value, bool validate, [CallerMemberName] string propertyName = "") {
            bool hasChanged = SetProperty(ref backingStore, value, propertyName);
            // An unchanged value skips both the notification and validation; a changed one is
            // validated only when the caller asks for it.
            if (hasChanged && validate) {
                Revalidate();
            }
            return hasChanged;
        }

        public void Revalidate() {
            Result = GetValidationResult();
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) {
            // Errors are reported only at the object level; asking for a named property yields
            // nothing.
            if (string.IsNullOrEmpty(propertyName)) {
                yield return Result;
            }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            Revalidate();
            // A valid object yields an empty sequence instead of a null entry.
            return Result == null ? Array.Empty<ValidationResult>() : new[] { Result };
        }

        /// <summary>
        /// If this instance has any errors, throw a VelvelioException with the ErrorMessage.
        /// </summary>
        public void RevalidateAndThrowIfInvalid() {
            // Recomputes first so the check reflects current values rather than the last stored
            // Result.
            Revalidate();
            if (HasErrors) {
                throw new VelvelioException(ErrorMessage);
            }
        }
    }
}
