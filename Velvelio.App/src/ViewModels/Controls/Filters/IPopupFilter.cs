/*
 * Describes a popup filter control: its title, label and icon, whether the popup is open, whether
 * a filter is set, and a list of items with at most one selected. It raises an event when the
 * selection changes and offers commands to toggle the popup or clear the filter.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.Controls.Filters
{
    public interface IPopupFilter<T>
    {
        string Title { get;  }
        string Label { get; }
        FontAwesome.Sharp.IconChar Icon { get; }

        bool IsPopupOpen { get; set; }
        bool HasFilter { get; }

        event EventHandler<SelectedItemChangedEventArgs<T>> SelectedItemChanged;

        IRelayCommand ClearFilterCommand { get; }
        IRelayCommand TogglePopupCommand { get; }

        IEnumerable<PopupFilterItemViewModel<T>> Items { get; }
        PopupFilterItemViewModel<T>? SelectedItem { get; set; }
    }
}
