/*
 * Generic base for per-entity descriptors used by the resource screens. Subclasses supply labels,
 * icon, display name, list item conversion and navigation targets, and name a policy type whose
 * public static Create, Update, View and Delete methods are found and called by reflection.
 * ShowDeletePrompt combines these: it asks for confirmation, runs the overridable Delete, and
 * sends a notification on success.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Reflection;

namespace Velvelio.App.Resources
{
    public abstract class BaseResource<TModel> where TModel : Model<TModel>, new()
    {
        public abstract string ModelPlural { get; }
        public abstract string ModelSingular { get; }

        public abstract IconChar Icon { get; }

        public abstract string GetDisplayName(TModel model);
        public abstract EntityViewModel<TModel> ToViewModelItem(TModel model);

        /// <summary>
        /// Null unless overridden, in which case every Authorized* check returns false.
        /// </summary>
        protected virtual Type Policy { get; } = null!;

        public virtual bool AuthorizedToCreate()
        {
            // A missing policy or Create method denies; otherwise the method gets the current user
            // and its result is unboxed to bool.
            MethodInfo method = Policy?.GetMethod("Create", BindingFlags.Public | BindingFlags.Static);
            return method != null && (bool)method.Invoke(null, new object[] { Auth.User() });
        }
        public virtual bool AuthorizedToDelete(TModel model)
        {
            // Same lookup as AuthorizedToCreate, but the policy method receives (user, model).
            MethodInfo method = Policy?.GetMethod("Delete", BindingFlags.Public | BindingFlags.Static);
            return method != null && (bool)method.Invoke(null, new object[] { Auth.User(), model });
        }
        public virtual bool AuthorizedToUpdate(TModel model)
        {
            MethodInfo method = Policy?.GetMethod("Update", BindingFlags.Public | BindingFlags.Static);
            return method != null && (bool)method.Invoke(null, new object[] { Auth.User(), model });
        }
        public virtual bool AuthorizedToView(TModel model)
        {
            MethodInfo method = Policy?.GetMethod("View", BindingFlags.Public | BindingFlags.Static);
            return method != null && (bool)method.Invoke(null, new object[] { Auth.User(), model });
        }

        /// <summary>
        /// The navigation hooks throw NotSupportedException unless overridden, so only the
        /// overridden ones can be called.
        /// </summary>
        public virtual void NavigateToCreatePage(INavigationService navigation)
        {
            throw new NotSupportedException();
        }
        public virtual void NavigateToEditPage(INavigationService navigation, TModel model)
        {
            throw new NotSupportedException();
        }
        public virtual void NavigateToDetailsPage(INavigationService navigation, TModel model)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Plain model delete; overrides add related records or a cascading delete.
        /// </summary>
        protected virtual bool Delete(TModel model)
        {
            return model.Delete();
        }

        /// <summary>
        /// Returns true only when the user confirms and Delete succeeds; the notification goes
        /// through the default weak-reference messenger.
        /// </summary>
        public bool ShowDeletePrompt(IDialogService dialogService, TModel model)
        {
            string displayName = GetDisplayName(model);

            if (dialogService.Ask($"¿Está seguro que desea eliminar la entidad {displayName} del sistema?",
                                  $"Eliminar {ModelSingular}"))
            {
                if (Delete(model))
                {
                    WeakReferenceMessenger.Default.Send(new NotificationMessage($"Se ha borrado la entidad {displayName} correctamente"));
                    return true;
                }
            }
            return false;
        }
    }
}
