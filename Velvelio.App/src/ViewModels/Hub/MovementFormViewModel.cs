/*
 * Holds one movement: an account and a signed amount, where positive counts as credit and negative
 * as debit. IsCredit, IsDebit and IsZero are views over Amount's sign; writing them rewrites
 * Amount, and Amount announces them only when its sign changes. Validate runs every validator and
 * reports whether there are no errors.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Hub
{
  public class MovementFormViewModel : ObservableValidator
  {
    private decimal amount;
    private AccountViewModel account;

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Cuenta")]
    public AccountViewModel Account
    {
      get => account;
      set
      {
        if (value == null)
          return;

        SetProperty(ref account, value, true);
      }
    }

    [Display(Name = "Monto"), CustomValidation(typeof(MovementFormViewModel), nameof(ValidateAmount))]
    public decimal Amount
    {
      get => amount;
      set
      {
        var prevAmount = Amount;

        // Example: 5 to 8 keeps the sign and announces nothing; 5 to -5, or 0 to 5, changes
        // Math.Sign and refreshes all three flags.
        if (SetProperty(ref amount, value, true) && Math.Sign(prevAmount) != Math.Sign(value))
        {
          // changes the sign of the amount
          OnPropertyChanged(nameof(IsCredit));
          OnPropertyChanged(nameof(IsDebit));
          OnPropertyChanged(nameof(IsZero));
        }
      }
    }

    public bool IsZero
    {
      get => Amount == 0;
      // Any write, true or false, sets the amount to zero.
      set => Amount = 0;
    }

    public bool IsCredit
    {
      // Zero counts as credit.
      get => Amount >= 0;
      set
      {
        if (value == IsCredit)
          return;

        // The magnitude is kept and only the sign flips: -20 becomes 20; zero stays zero.
        Amount = value
          ? Math.Abs(Amount)
          : -Math.Abs(Amount);
      }
    }

    public bool IsDebit
    {
      get => Amount < 0;
      set => IsCredit = !value;
    }

    public bool Validate()
    {
      ValidateAllProperties();
      return !HasErrors;
    }

    public static ValidationResult ValidateAmount(decimal amount, ValidationContext _)
    {
      // Zero is rejected because the sign carries the direction; negatives are allowed.
      if (amount == 0) return new ValidationResult("El monto debe ser distinto de cero");

      return ValidationResult.Success;
    }
  }
}
