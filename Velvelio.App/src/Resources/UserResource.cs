/*
 * Fills in BaseResource's overridable members for users. Create and edit share UserFormViewModel,
 * with null for a new user and the model when editing. Details open UserDetailsViewModel, list
 * items are UserViewModel wrappers, and the display text is the user's Name. Permissions come from
 * the UserPolicy type.
 */
using FontAwesome.Sharp;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using System;

namespace Velvelio.App.Resources
{
    public class UserResource : BaseResource<Models.User>
    {
        public override string ModelPlural => "Operadores";
        public override string ModelSingular => "Operador";

        public override IconChar Icon => IconChar.User;

        public override void NavigateToCreatePage(INavigationService navigation) => navigation.Navigate<UserFormViewModel>(null);

        public override void NavigateToEditPage(INavigationService navigation, Models.User model) => navigation.Navigate<UserFormViewModel>(model);

        public override void NavigateToDetailsPage(INavigationService navigation, Models.User model) => navigation.Navigate<UserDetailsViewModel>(model);

        public override EntityViewModel<Models.User> ToViewModelItem(Models.User model) => new UserViewModel(model);

        public override string GetDisplayName(Models.User model) => model.Name;

        /// <summary>
        /// UserPolicy allows non-admins to update only their own record and never lets an admin
        /// delete themselves.
        /// </summary>
        protected override Type Policy { get; } = typeof(UserPolicy);
    }
}
