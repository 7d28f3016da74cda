/*
 * Provides a generic single-choice popup filter whose items carry a value, an icon and a name.
 * Assigning SelectedItem keeps the items' IsSelected flags, the shown Label and Icon, the clear
 * command's state and the popup's open state in step. It then reports the old and new values
 * through SelectedItemChanged. Clearing returns the label and icon to the defaults given to the
 * constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;
using SqlKata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Controls.Filters
{
    /// <summary>
    /// One popup entry; its IsSelected flag is set and reset by the owning filter's SelectedItem
    /// setter.
    /// </summary>
    public class PopupFilterItemViewModel<T> : ObservableObject
    {
        private string name;
        private IconChar icon;
        private bool isSelected;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public IconChar Icon
        {
            get => icon;
            set => SetProperty(ref icon, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public T Value { get; set; }

        /// <summary>
        /// Writes the fields directly, so construction raises no change notifications.
        /// </summary>
        public PopupFilterItemViewModel(T value, IconChar icon, string name)
        {
            Value = value;
            this.icon = icon;
            this.name = name;
        }
    }

    public class PopupFilterViewModel<T> : ObservableObject, IPopupFilter<T>
    {
        private IEnumerable<PopupFilterItemViewModel<T>> items = Enumerable.Empty<PopupFilterItemViewModel<T>>();
        private IconChar icon;
        private string label;
        private bool isPopupOpen;
        private PopupFilterItemViewModel<T> selectedItem;
        private bool canClearFilter = true;

        public event EventHandler<SelectedItemChangedEventArgs<T>> SelectedItemChanged;

        public IconChar Icon
        {
            get => icon;
            protected set => SetProperty(ref icon, value);
        }
        public string Label
        {
            get => label;
            protected set => SetProperty(ref label, value);
        }
        public bool IsPopupOpen
        {
            get => isPopupOpen;
            set => SetProperty(ref isPopupOpen, value);
        }
        /// <summary>
        /// Label and Icon revert to DefaultLabel and DefaultIcon when the selection is cleared;
        /// Title is also built from DefaultLabel.
        /// </summary>
        public string DefaultLabel { get; set; }
        public IconChar DefaultIcon { get; set; }
        public string Title => "Filtrar por " + DefaultLabel;
        public IEnumerable<PopupFilterItemViewModel<T>> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        public PopupFilterItemViewModel<T> SelectedItem
        {
            get => selectedItem;
            // Items are compared by reference, so assigning the current item again does nothing.
            // The old item is unflagged before the new one is flagged, so at most one item stays
            // selected through this setter. A change also closes the popup and re-evaluates the
            // clear command. SelectedItemChanged is raised last, once the state is consistent.
            set
            {
                var oldValue = selectedItem;
                if (oldValue != value)
                {
                    if (oldValue is not null)
                        oldValue.IsSelected = false;

                    selectedItem = value;

                    if (value is not null)
                    {
                        value.IsSelected = true;
                        Label = value.Name;
                        Icon = value.Icon;
                    }
                    else
                    {
                        Label = DefaultLabel;
                        Icon = DefaultIcon;
                    }

                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasFilter));
                    ClearFilterCommand.NotifyCanExecuteChanged();
                    IsPopupOpen = false;

                    OnSelectedItemChanged(oldValue, value);
                }
            }
        }

        /// <summary>
        /// Passes the unwrapped values, with default(T) for a missing item; for value types this
        /// looks the same as an item holding default(T).
        /// </summary>
        protected virtual void OnSelectedItemChanged(PopupFilterItemViewModel<T> oldValue, PopupFilterItemViewModel<T> newValue)
        {
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs<T>(oldValue is null ? default : oldValue.Value, newValue is null ? default : newValue.Value));
        }

        public bool HasFilter => SelectedItem is not null;

        public IRelayCommand ClearFilterCommand { get; }
        public IRelayCommand TogglePopupCommand { get; }

        public PopupFilterViewModel()
            : this(IconChar.Filter, "Filtrar")
        {
        }

        /// <summary>
        /// Both commands exist before any subclass constructor sets SelectedItem, whose setter
        /// notifies ClearFilterCommand.
        /// </summary>
        public PopupFilterViewModel(IconChar icon, string label)
        {
            DefaultIcon = icon;
            DefaultLabel = label;
            Icon = icon;
            this.label = label;

            ClearFilterCommand = new RelayCommand(ClearFilter, 
                () => HasFilter && CanClearFilter);

            TogglePopupCommand = new RelayCommand(TogglePopup);
        }

        private void TogglePopup()
        {
            IsPopupOpen = !IsPopupOpen;
        }

        private void ClearFilter()
        {
            SelectedItem = null;
        }

        /// <summary>
        /// Turning this off disables ClearFilterCommand at once, though SelectedItem can still be
        /// set to null directly.
        /// </summary>
        public bool CanClearFilter
        {
            get => canClearFilter;
            set
            {
                if (SetProperty(ref canClearFilter, value))
                    ClearFilterCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public class SelectedItemChangedEventArgs<T> : EventArgs
    {
        public T OldValue { get; }
        public T NewValue { get; }

        public SelectedItemChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
