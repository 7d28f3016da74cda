/*
 * Drives the form for creating or editing a user. Initialize generates a password for new users
 * and decides from the user policy whether the role may change. Load copies an existing user into
 * the bound properties, and Fill writes them back, hashing the password only when one must be
 * stored. The static validators read the form from the validation context, and after a save a role
 * change is broadcast through the messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Humanizer;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Velvelio.App.ViewModels.Forms
{
    public class UserFormViewModel : BaseFormViewModel<User>, INavigationPage
    {
        bool showPassword;
        string name = string.Empty;
        string password = string.Empty;
        string passwordConfirm = string.Empty;
        RoleViewModel role = RoleViewModel.Find(UserRole.Cashier);
        public IReadOnlyList<RoleViewModel> RolesList { get; } = RoleViewModel.All;

        readonly RandomSpanishPassword randomPassword = new RandomSpanishPassword() { WithoutSpecialChars = true, MinChars = 4 };

        public UserFormViewModel(INavigationService navigationService) : base(navigationService)
        {
            GeneratePasswordCommand = new RelayCommand(GeneratePassword);
        }

        protected override void Initialize()
        {
            if (model is null)
            {
                GeneratePassword();
            }

            // A new user can always get a role; an existing one only if the policy allows role
            // updates for that user.
            CanUpdateRole =
                model is null ||
                Auth.Can<User>(UserPolicy.UpdateRole, model);
        }

        public IRelayCommand GeneratePasswordCommand { get; }

        public bool CanUpdateRole { get; protected set; }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Nombre")]
        public string Name { get => name; set => SetProperty(ref name, value, true); }

        [Display(Name = "Contraseña")]
        [CustomValidation(typeof(UserFormViewModel), nameof(ValidatePassword))]
        public string Password { get => password; set => SetProperty(ref password, value, true); }

        /// <summary>
        /// Saving depends on the confirmation, so the save command re-evaluates on every change.
        /// </summary>
        [CustomValidation(typeof(UserFormViewModel), nameof(ValidatePasswordConfirm))]
        public string PasswordConfirm { get => passwordConfirm; set { SetProperty(ref passwordConfirm, value, true); SaveCommand.NotifyCanExecuteChanged(); } }

        /// <summary>
        /// Assignments are dropped while CanUpdateRole is false, including the one Load makes, so
        /// the role then stays at its current value.
        /// </summary>
        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Rol")]
        [CustomValidation(typeof(UserFormViewModel), nameof(ValidateRole))]
        public RoleViewModel Role { get => role; set { if (CanUpdateRole) SetProperty(ref role, value, true); } }

        public bool ShowPassword { get => showPassword; set => SetProperty(ref showPassword, value); }

        protected override void Fill(User model)
        {
            model.Name = Name.Trim();
            // Without permission, the stored role is kept.
            model.Role = CanUpdateRole ? (UserRole)Role : model.Role;

            // While editing, an empty password keeps the current one.
            if (IsCreating || (IsEditing && !string.IsNullOrEmpty(Password)))
            {
                model.Password = Auth.Hash(Password);
            }
        }

        protected override void Load(User model)
        {
            Name = model.Name;
            Role = (RoleViewModel)model.Role;
        }

        protected override void NotifyModelUpdated(User entity)
        {
            base.NotifyModelUpdated(entity);

            // GetChanged holds each changed key's previous value, so the old role comes from it
            // and the new one from the entity.
            var changedValues = entity.GetChanged();
            if (changedValues.ContainsKey("Role"))
            {
                var previousRole = (UserRole)changedValues["Role"];

                WeakReferenceMessenger.Default.Send(new UserRoleChangedMessage(entity, previousRole, entity.Role));
            }
        }

        protected void GeneratePassword()
        {
            // Joins three generated pieces with periods and shows the password, which also skips
            // the confirmation check.
            Password = string.Join(".", randomPassword.Take(3));
            ShowPassword = true;
        }

        public static ValidationResult? ValidatePassword(string password, ValidationContext context)
        {
            var instance = (UserFormViewModel)context.ObjectInstance;
            return UserViewModel.ValidatePassword(password, context, instance.IsEditing);
        }

        public static ValidationResult? ValidateRole(RoleViewModel roleVM, ValidationContext context)
        {
            var instance = (UserFormViewModel)context.ObjectInstance;
            // Only existing users moving to a non-admin role are checked. Demoting the sole admin
            // fails, while demoting one of two admins succeeds.
            if (instance.model is not null && roleVM.Value != UserRole.Admin)
            {
                var existsAnotherAdmin = User.Where(nameof(Role), UserRole.Admin).WhereNot("Id", instance.model.Id).Exists();
                if (!existsAnotherAdmin)
                {
                    return new ValidationResult("Debe haber al menos un administrador en el sistema");
                }
            }
            return ValidationResult.Success;
        }

        public static ValidationResult? ValidatePasswordConfirm(string _, ValidationContext context)
        {
            var instance = (UserFormViewModel)context.ObjectInstance;
            // The passed value is ignored; the form's two fields are compared, and only while the
            // password is hidden.
            if (!instance.ShowPassword && instance.Password != instance.PasswordConfirm)
            {
                return new ValidationResult("Las contraseñas no coinciden");
            }

            return ValidationResult.Success;
        }
    }
}
