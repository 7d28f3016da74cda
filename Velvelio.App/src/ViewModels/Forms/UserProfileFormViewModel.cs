/*
 * Reuses the user form so the signed-in user can edit their own profile. Initialize sets that user
 * as the model before the base logic runs, so no password is generated and role editing follows
 * the policy. A UserViewModel built from the same user supplies the avatar color, initials and
 * dates.
 */
using System;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.Forms
{
    public class UserProfileFormViewModel : UserFormViewModel
    {
        UserViewModel userViewModel;

        public UserProfileFormViewModel(INavigationService navigationService) : base(navigationService) { }

        protected override void Initialize()
        {
            model = Auth.User();

            userViewModel = new(model);

            base.Initialize();
        }

        public override string Title => "Mi Perfil";
        public System.Drawing.Color Color => userViewModel.Color;
        public string Initials => userViewModel.Initials;
        public DateTime CreatedAt => userViewModel.CreatedAt;
        public DateTime UpdatedAt => userViewModel.UpdatedAt;
    }
}
