/*
 * Creates the first admin user at startup from a name, a password and a confirmation, each
 * validated as it changes. Save validates everything again, stores the user with a hashed password
 * and the admin role, logs in as that user, and closes the page with a true result. The
 * confirmation rule reads the other fields through the validation context. The password setter
 * re-runs that rule, so a mismatch is updated when either field changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Startup;

public class FirstUserCreateViewModel : ObservableValidator, INavigationPage
{
    public string Title => "Cree su usuario";
    public IconChar Icon => default;

    private bool showPassword = false;
    private readonly INavigationService navigationService;
    
    public IRelayCommand SaveCommand { get; }
    public FirstUserCreateViewModel(INavigationService navigationService)
    {
        this.navigationService = navigationService;
        SaveCommand = new RelayCommand(Save);
    }
    
    public void OnNavigatedTo(NavigationEvent e)
    {
        
    }

    private string name = "";
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Nombre")]
    public string Name
    {
        get => name;
        set
        {
            SetProperty(ref name, value, true);
            SaveCommand.NotifyCanExecuteChanged();
        }
    }
    
    private string password = "";
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Contraseña")]
    [CustomValidation(typeof(FirstUserCreateViewModel), nameof(ValidatePassword))]
    public string Password
    {
        get => password;
        set
        {
            SetProperty(ref password, value, true);
            SaveCommand.NotifyCanExecuteChanged();
            // Revalidates the confirmation against the new password only once something has been
            // typed into it. The mismatch error then appears or clears without touching the
            // confirmation field, and an untouched empty confirmation shows no error early.
            if (PasswordConfirm != "")
            {
                ValidateProperty(PasswordConfirm, nameof(PasswordConfirm));
            }
        }
    }
    
    private string passwordConfirm = "";
    [Display(Name = "Confirmar contraseña")]
    [CustomValidation(typeof(FirstUserCreateViewModel), nameof(ValidatePasswordConfirm))]
    public string PasswordConfirm
    {
        get => passwordConfirm;
        set
        {
            SetProperty(ref passwordConfirm, value, true);
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    public bool ShowPassword
    {
        get => showPassword;
        set => SetProperty(ref showPassword, value);
    }

    private void Save()
    {
        // Validates every property, including ones never edited, because SaveCommand has no
        // can-execute condition and untouched fields carry no errors yet.
        ValidateAllProperties();
        if (HasErrors) return;

        var user = new User
        {
            Name = Name,
            Password = Auth.Hash(Password),
            Role = UserRole.Admin,
            LastLoginAt = DateTime.Now
        };
        
        user.Save();
        Auth.ForceLoginAs(user, true);
        
        navigationService.Close(this, true);
    }
    
    /// <summary>
    /// Reuses the user view model's password rule, so this page checks passwords the same way.
    /// </summary>
    public static ValidationResult? ValidatePassword(string password, ValidationContext context)
    {
        return UserViewModel.ValidatePassword(password, context, false);
    }

    /// <summary>
    /// The value argument is ignored; both fields are read from the view model in the context.
    /// While ShowPassword is on, the fields are not compared. For example, password abc with an
    /// empty confirmation passes when shown and fails with a mismatch when hidden.
    /// </summary>
    public static ValidationResult? ValidatePasswordConfirm(string a, ValidationContext context)
    {
        var viewModel = (FirstUserCreateViewModel)context.ObjectInstance;
        if (!viewModel.ShowPassword)
        {
            if (viewModel.Password != viewModel.PasswordConfirm)
            {
                return new ValidationResult("Las contraseñas no coinciden");
            }
        }
        return ValidationResult.Success;
    }

    /// <summary>
    /// Treats any LoginViewModel as equal to this page; this is a separate method, not an override
    /// of object.Equals.
    /// </summary>
    public bool Equals(INavigationPage other)
    {
        return other is LoginViewModel;
    }
}
