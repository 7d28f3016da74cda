/*
 * Selectable kind of sale line, with a label, icon and optional group, that can save its pinned
 * state and create line details.
 */
using System;
using FontAwesome.Sharp;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public interface ILineOption : IEquatable<ILineOption>
    {
        string Label { get; }
        IconChar Icon { get; }
        string? Group { get; }

        void SavePinnedState(UserPrefs userPrefs, bool isPinned);

        ILineDetails ToLineDetails(LineViewModel lineViewModel);
    }
}
