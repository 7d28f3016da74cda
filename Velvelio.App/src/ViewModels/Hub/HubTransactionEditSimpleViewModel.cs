/*
 * Backs a two-account transfer form. The user picks a source account, a destination account and a
 * positive amount, and the form shows each account's balance before and after and builds a
 * transaction that moves the amount from one account to the other. Data-annotation and custom
 * validators gate CreateTransaction, which returns null while any error remains. Setting either
 * account revalidates the other, so the same-account error appears or clears on both fields.
 * SwapAccounts and InitializeFromTransaction write the backing fields directly, so the setters'
 * side effects do not run for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Hub
{
  public class HubTransactionEditSimpleViewModel : ObservableValidator, ITransactionEditMode
  {
    private decimal amount;

    private string notes = string.Empty;

    private AccountViewModel fromAccount;
    private AccountViewModel toAccount;

    private DateTime selectedDate = DateTime.Now;

    /// <summary>
    /// Snapshot of the account's current balance, taken when the account is assigned through its
    /// setter; the "after" values are computed from it.
    /// </summary>
    private decimal fromAccountBalanceBefore;
    private decimal toAccountBalanceBefore;

    /// <summary>
    /// Starts empty so bindings enumerate nothing until SetAccountsList supplies the choices.
    /// </summary>
    private IEnumerable<AccountViewModel> accountsList = Enumerable.Empty<AccountViewModel>();

    public IRelayCommand SwapAccountsCommand { get; }

    public HubTransactionEditSimpleViewModel()
    {
      // Swap is enabled only when both accounts are chosen; each account setter calls
      // NotifyCanExecuteChanged so the button follows.
      SwapAccountsCommand = new RelayCommand(SwapAccounts, () =>
        FromAccount != null && ToAccount != null);
    }

    /// <summary>
    /// Balance snapshots swap together with the accounts so each stays paired with its account.
    /// Example with from 100, to 50 and amount 30: before the swap the results are 70 and 80; after
    /// it they are 50 - 30 = 20 and 100 + 30 = 130.
    /// </summary>
    private void SwapAccounts()
    {
      (fromAccount, toAccount) = (toAccount, fromAccount);
      (fromAccountBalanceBefore, toAccountBalanceBefore) = (toAccountBalanceBefore, fromAccountBalanceBefore);

      // need to revalidate the other property since the @save button needs to know these changed
      ValidateProperty(fromAccount, nameof(FromAccount));
      ValidateProperty(toAccount, nameof(ToAccount));

      // The setters were bypassed, so every dependent property is announced here by hand.
      OnPropertyChanged(nameof(FromAccount));
      OnPropertyChanged(nameof(ToAccount));
      OnPropertyChanged(nameof(FromAccountBalanceBefore));
      OnPropertyChanged(nameof(FromAccountBalanceAfter));
      OnPropertyChanged(nameof(ToAccountBalanceBefore));
      OnPropertyChanged(nameof(ToAccountBalanceAfter));
    }

    public IEnumerable<AccountViewModel> AccountsList
    {
      get => accountsList;
      // Accounts at Locked permission level or above are dropped from the choices; the filter is
      // lazy and runs each time the list is enumerated.
      protected set => SetProperty(ref accountsList, value.Where(a => a.PermissionLevel < AccountPermissionLevel.Locked), nameof(AccountsList));
    }

    [Display(Name = "Descripción")]
    [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
    public string Notes
    {
      get => notes;
      set => SetProperty(ref notes, value, true);
    }

    /// <summary>
    /// Returns empty for null, a fixed notice when the balance is hidden, and otherwise the current
    /// balance in currency format.
    /// </summary>
    private string GetHidableBalanceText(Account account)
    {
      if (account == null)
        return "";

      if (account.IsBalanceHidden())
        return "El saldo de esta cuenta está oculto.";

      return $"Saldo actual: {account.GetCurrentBalance():C}";
    }

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Cuenta de origen"), CustomValidation(typeof(HubTransactionEditSimpleViewModel), nameof(ValidateAccounts))]
    public AccountViewModel FromAccount
    {
      get => fromAccount;
      set
      {
        // Null writes are ignored, so a chosen account cannot be cleared through this property;
        // the guard also keeps value.Model below from being read on null.
        if (value == null)
          return;

        SetProperty(ref fromAccount, value, true);

        // ValidateAccounts depends on both accounts, so the other field is rechecked to add or
        // clear its same-account error as well.
        if (toAccount != null)
          ValidateProperty(toAccount, nameof(ToAccount));

        SwapAccountsCommand.NotifyCanExecuteChanged();

        // Balance is read once here; the snapshot changes only when the account is assigned again.
        FromAccountBalanceBefore = value.Model.GetCurrentBalance();

        OnPropertyChanged(nameof(FromAccountBalanceAfter));
        OnPropertyChanged(nameof(ShowSummary));
      }
    }

    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Cuenta de destino"), CustomValidation(typeof(HubTransactionEditSimpleViewModel), nameof(ValidateAccounts))]
    public AccountViewModel ToAccount
    {
      get => toAccount;
      set
      {
        if (value == null)
          return;

        SetProperty(ref toAccount, value, true);

        if (fromAccount != null)
          ValidateProperty(fromAccount, nameof(FromAccount));

        SwapAccountsCommand.NotifyCanExecuteChanged();

        ToAccountBalanceBefore = value.Model.GetCurrentBalance();

        OnPropertyChanged(nameof(ToAccountBalanceAfter));
        OnPropertyChanged(nameof(ShowSummary));
      }
    }

    /// <summary>
    /// Required never fails on a decimal, which cannot be null; ValidateAmount is what rejects zero
    /// and negative values.
    /// </summary>
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Monto"), CustomValidation(typeof(HubTransactionEditSimpleViewModel), nameof(ValidateAmount))]
    public decimal Amount
    {
      get => amount;
      set
      {
        // Dependents are announced only when the value actually changed.
        if (SetProperty(ref amount, value, true))
        {
          OnPropertyChanged(nameof(AmountNegative));
          OnPropertyChanged(nameof(FromAccountBalanceAfter));
          OnPropertyChanged(nameof(ToAccountBalanceAfter));
          OnPropertyChanged(nameof(ShowSummary));
        }
      }
    }

    /// <summary>
    /// Obtiene o establece la fecha de la transacción.
    /// </summary>
    [Required(ErrorMessage = "El campo {0} es requerido")]
    [Display(Name = "Fecha")]
    public DateTime SelectedDate
    {
      get => selectedDate;
      set => SetProperty(ref selectedDate, value, true);
    }

    public decimal AmountNegative => -Amount;

    public decimal FromAccountBalanceBefore
    {
      get => fromAccountBalanceBefore;
      set => SetProperty(ref fromAccountBalanceBefore, value);
    }

    /// <summary>
    /// Example: before 100 and amount 30 gives 70, while ToAccountBalanceAfter with before 50 gives
    /// 80.
    /// </summary>
    public decimal FromAccountBalanceAfter => FromAccountBalanceBefore - Amount;

    public decimal ToAccountBalanceBefore
    {
      get => toAccountBalanceBefore;
      set => SetProperty(ref toAccountBalanceBefore, value);
    }

    public decimal ToAccountBalanceAfter => ToAccountBalanceBefore + Amount;

    /// <summary>
    /// Obtiene si el resumen de la transacción se debe mostrar.
    /// </summary>
    public bool ShowSummary => FromAccount != null && ToAccount != null && !HasErrors;

    /// <summary>
    /// Direction comes from which account is source and which is destination, so only the magnitude
    /// is entered; 0 and -5 both fail.
    /// </summary>
    public static ValidationResult ValidateAmount(decimal amount, ValidationContext _)
    {
      if (amount <= 0) return new ValidationResult("El monto debe ser positivo");

      return ValidationResult.Success;
    }

    /// <summary>
    /// Shared by both account properties; it ignores the passed value and reads both accounts from
    /// the instance. It passes while either account is unset, leaving that case to Required.
    /// </summary>
    public static ValidationResult ValidateAccounts(AccountViewModel _a, ValidationContext context)
    {
      var instance = (HubTransactionEditSimpleViewModel)context.ObjectInstance;
      if (instance.FromAccount == null || instance.ToAccount == null)
        return ValidationResult.Success;

      if (instance.FromAccount.Model.Is(instance.ToAccount))
        return new ValidationResult("Las cuentas no pueden ser las mismas");

      return ValidationResult.Success;
    }

    /// <summary>
    /// Crea una transacción a partir de los datos del formulario.
    /// </summary>
    /// <returns>La transacción <see cref="Transaction"/> creada.</returns>
    public Transaction CreateTransaction()
    {
      // A null result tells the caller to keep the form open with the errors shown.
      ValidateAllProperties();

      if (HasErrors)
        return null;

      var builder = new TransactionBuilder
      {
        Type = TransactionType.Other,
        Notes = Notes.TrimToNull(),
        TransactionDate = SelectedDate,
      };

      // Equal and opposite amounts, e.g. 30 gives -30 on the source and +30 on the destination,
      // summing to zero.
      builder.AddMovement(FromAccount.Model, -Amount);
      builder.AddMovement(ToAccount.Model, Amount);

      return builder.Create();
    }

    /// <summary>
    /// Inicializa el formulario con los datos de una transacción.
    /// </summary>
    /// <param name="transaction">Transacción con la que inicializar.</param>
    public void InitializeFromTransaction(Transaction transaction)
    {
      Notes = transaction.Notes ?? string.Empty;

      var movements = transaction.Movements;

      // The first negative movement is taken as the source and the first positive one as the
      // destination; First throws if there is none. The fields are set directly, so no balance
      // snapshot, validation or swap-command refresh happens here.
      fromAccount = new AccountViewModel(movements.First(m => m.Amount < 0).Account);
      toAccount = new AccountViewModel(movements.First(m => m.Amount > 0).Account);

      Amount = transaction.Amount;
    }

    public void SetAccountsList(IEnumerable<AccountViewModel> accounts)
    {
      // Goes through the protected setter, which wraps the list in the Locked-level filter.
      AccountsList = accounts;
    }
  }
}
