/*
 * Observable collection whose items report property changes and validation errors, with those
 * errors rolled up into one collection-level error state. Items are subscribed when added through
 * a constructor, InsertItem or SetItem, and unsubscribed when removed, replaced or cleared. Item
 * error events reach OnItemErrorsChanged, which keeps at most one ValidationResult per item in a
 * dictionary. HasErrors is true while that dictionary has entries, and ErrorMessage shows one
 * stored message. Item property changes are forwarded unchanged through ItemPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Velvelio.App.Collections
{
    public class NotifyErrorCollection<T> : ObservableCollection<T>, INotifyErrorCollection<T> where T : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public event PropertyChangedEventHandler ItemPropertyChanged;
        /// <summary>
        /// Keyed by the item itself, so two items that compare equal share one entry.
        /// </summary>
        private readonly Dictionary<T, ValidationResult> errors = new Dictionary<T, ValidationResult>();
        private string errorMessage = string.Empty;

        public NotifyErrorCollection()
        {
        }

        /// <summary>
        /// The base constructor fills the collection without calling InsertItem, so each item is
        /// registered here explicitly.
        /// </summary>
        public NotifyErrorCollection(IEnumerable<T> collection) : base(collection)
        {
            foreach (T item in this)
            {
                RegisterItem(item);
            }
        }

        public NotifyErrorCollection(List<T> list) : base(list)
        {
            foreach (T item in this)
            {
                RegisterItem(item);
            }
        }

        public bool HasErrors => errors.Count > 0;

        public string ErrorMessage
        {
            get => errorMessage;
            protected set
            {
                if (errorMessage == value)
                {
                    return;
                }

                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Drops an item's stored error and raises the HasErrors change only when the last entry
        /// goes. ErrorMessage is refreshed, and ErrorsChanged raised, only when the removed message
        /// is the one shown. The replacement is the first remaining message in dictionary order, or
        /// empty.
        /// </summary>
        private void RemoveFromErrorBag(T item)
        {
            if (errors.TryGetValue(item, out ValidationResult value))
            {
                errors.Remove(item);

                if (!HasErrors)
                {
                    OnPropertyChanged(nameof(HasErrors));
                }

                if (value.ErrorMessage == ErrorMessage)
                {
                    ErrorMessage = errors.Values.FirstOrDefault()?.ErrorMessage ?? string.Empty;

                    OnErrorsChanged(null);
                }
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected virtual void RegisterItem(T item)
        {
            item.PropertyChanged += Item_PropertyChanged;
            item.ErrorsChanged += Item_ErrorsChanged;
        }

        protected virtual void UnregisterItem(T item)
        {
            item.PropertyChanged -= Item_PropertyChanged;
            item.ErrorsChanged -= Item_ErrorsChanged;
        }

        /// <summary>
        /// Only subscribes: an item that already has errors is not counted until it raises
        /// ErrorsChanged again.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            RegisterItem(item);
        }

        /// <summary>
        /// Unsubscribing first keeps the removed item's later events away from this collection.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            T removedItem = this[index];
            UnregisterItem(removedItem);
            base.RemoveItem(index);
            RemoveFromErrorBag(removedItem);
        }

        protected override void SetItem(int index, T item)
        {
            T oldItem = this[index];
            UnregisterItem(oldItem);
            RemoveFromErrorBag(oldItem);
            base.SetItem(index, item);
            RegisterItem(item);
        }

        /// <summary>
        /// HasErrors is captured first, so the change events fire only if errors existed before the
        /// clear.
        /// </summary>
        protected override void ClearItems()
        {
            bool hadErrors = HasErrors;
            foreach (T item in this)
            {
                UnregisterItem(item);
            }

            base.ClearItems();
            errors.Clear();
            ErrorMessage = string.Empty;

            if (hadErrors)
            {
                OnErrorsChanged(null);
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnItemPropertyChanged((T)sender, e);
        }

        private void Item_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            OnItemErrorsChanged((T)sender, e);
        }

        /// <summary>
        /// With errors, the item's entry is replaced, and ErrorMessage takes its message when that
        /// message is non-empty. Without errors, the entry is removed, and ErrorMessage falls back
        /// to the first remaining message or empty. ErrorsChanged fires every time, and HasErrors
        /// only when it flipped. Example: two items in error, one clears, the entries go from 2 to
        /// 1, and no HasErrors event fires.
        /// </summary>
        protected virtual void OnItemErrorsChanged(T item, DataErrorsChangedEventArgs e)
        {
            // Value before this update, compared at the end.
            bool newHasErrors = HasErrors;

            if (item.HasErrors)
            {
                // Only the first error for the changed property, or else for the item, is kept.
                ValidationResult validationResult = item.GetErrors(e.PropertyName).OfType<ValidationResult>().FirstOrDefault()
                    ?? item.GetErrors(null)?.OfType<ValidationResult>().FirstOrDefault();
                errors[item] = validationResult ?? new ValidationResult("PropertyName");

                string errorMessage = validationResult?.ErrorMessage;
                if (!string.IsNullOrEmpty(errorMessage))
                    ErrorMessage = errorMessage;
            }
            else
            {
                errors.Remove(item);
                ErrorMessage = errors.Values.FirstOrDefault()?.ErrorMessage ?? string.Empty;
            }

            OnErrorsChanged(null);

            if (newHasErrors != HasErrors)
            {
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        protected virtual void OnItemPropertyChanged(T item, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(item, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private void OnErrorsChanged(string value)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(value));
        }

        /// <summary>
        /// Ignores propertyName and returns every stored result, one per item in error.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            return errors.Values;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return errors.Values;
        }
    }
}
