/*
 * Presents a User for display. Dates and name pass through, the role becomes a label, and color
 * and initials come from a lazily built avatar. Assigned cash register names are joined into one
 * line. It also provides a password check whose outcome depends on whether a user is being edited.
 */
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Controls;
using Velvelio.Database.Eloquent;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Toolkit = CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.ViewModels.Entities
{
    public class UserViewModel : EntityViewModel<User>
    {
        private UserAvatarViewModel? userAvatarViewModel;

        public DateTime CreatedAt => Model.CreatedAt;

        public DateTime UpdatedAt => Model.UpdatedAt;

        public DateTime? LastLoginAt => Model.LastLoginAt;

        public string Name => Model.Name;

        public string Role => RoleViewModel.Find(Model.Role).Label;

        /// <summary>
        /// Built once from the id and name. A later name change on Model does not rebuild it.
        /// </summary>
        public UserAvatarViewModel Avatar => userAvatarViewModel ??= new UserAvatarViewModel(Model.Id, Model.Name);

        public System.Drawing.Color Color => Avatar.Color;

        public string Initials => Avatar.Initials;

        /// <summary>
        /// Distinct keeps first occurrences in order, so registers A, A, B give "A, B". An
        /// assignment without a register contributes a null, which string.Join writes as an empty
        /// entry.
        /// </summary>
        public string AssignedCashRegisters
        {
            get
            {
                // Obtenemos los nombres sin duplicados
                var nombresUnicos = Model.AssignedCashRegisters
                    .Select(assignment => assignment.CashRegister?.Name)
                    .Distinct();

                // Unimos los nombres en una cadena separada por comas
                return string.Join(", ", nombresUnicos);
            }
        }

        public UserViewModel(User model) : base(model) { }

        /// <summary>
        /// An empty password passes only when editing. Otherwise any length from 8 to 64 inclusive
        /// passes: 7 fails, 8 and 64 pass, 65 fails.
        /// </summary>
        public static ValidationResult? ValidatePassword(string password, ValidationContext _, bool isEditing)
        {
            if (string.IsNullOrEmpty(password))
            {
                return isEditing ? ValidationResult.Success : new ValidationResult("El campo es requerido. ");
            }
            else
            {
                if (password.Length < 8 || password.Length > 64)
                {
                    return new ValidationResult("Debe contener entre 8 y 64 caracteres. ");
                }
            }
            return ValidationResult.Success;
        }
    }
}
