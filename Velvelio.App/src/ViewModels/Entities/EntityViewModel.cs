/*
 * Base for the entity view models. It wraps one model and makes equality, hashing and conversion
 * follow that model, so a view model equals another view model, or a bare model, that holds an
 * equal model.
 */
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;
using System;

namespace Velvelio.App.ViewModels.Entities
{
    public abstract class EntityViewModel<TModel> : IEquatable<TModel>
        where TModel : class
    {
        public TModel Model { get; protected set; }

        public EntityViewModel(TModel model)
        {
            this.Model = model;
        }

        public bool Equals(TModel other)
        {
            if (Model == null) return other == null;
            return ((object)Model).Equals(other);
        }

        public override bool Equals(object obj)
        {
            var vm = obj as EntityViewModel<TModel>;
            if (vm != null) return this.Equals(vm.Model);

            var model = obj as TModel;
            if (model != null) return this.Equals(model);

            if (obj == null && Model == null)
                return true;

            // Anything else falls back to reference equality.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Model?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// A null view model converts to null.
        /// </summary>
        public static implicit operator TModel(EntityViewModel<TModel> vm) => vm?.Model;
    }
}
