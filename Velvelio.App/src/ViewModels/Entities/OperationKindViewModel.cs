/*
 * Wraps an operation kind for display and accepts a null model, in which case dates and icon are
 * null and the name is a fixed placeholder.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Masters;
using System;

namespace Velvelio.App.ViewModels.Entities {
    public class OperationKindViewModel : EntityViewModel<OperationKind> {
        public DateTime? CreatedAt { get => Model?.CreatedAt; }
        public DateTime? UpdatedAt { get => Model?.UpdatedAt; }
        public string Name => Model?.Name ?? "(Sin tipo de trámite)";
        /// <summary>
        /// Every kind that is present gets the same tag icon.
        /// </summary>
        public IconChar? Icon => Model == null ? null : (IconChar?)IconChar.Tag;

        #region CONSTRUCTOR
        public OperationKindViewModel(OperationKind model)
            : base(model)
        { }
        #endregion
    }
}
