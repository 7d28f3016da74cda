/*
 * Wraps a product model for display, passing its dates, name, supplier and stock straight through
 * with no conversion.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Masters;
using System;

namespace Velvelio.App.ViewModels.Entities {
    /// <summary>
    /// Read-only product view model; Stock and Supplier may be null.
    /// </summary>
    public class ProductViewModel : EntityViewModel<Product> {
        /// <summary>
        /// Each property reads the model on every access, so model changes show without building a
        /// new view model.
        /// </summary>
        public DateTime CreatedAt { get => Model.CreatedAt; }
        public DateTime UpdatedAt { get => Model.UpdatedAt; }
        public string Name => Model.Name;
        public Supplier? Supplier => Model.Supplier;
        public int? Stock => Model.Stock;

        #region CONSTRUCTOR
        public ProductViewModel(Product model)
            : base(model)
        { }
        #endregion
    }
}
