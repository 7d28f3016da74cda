using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using FontAwesome.Sharp;
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database;

namespace Velvelio.App.ViewModels.Forms
{
  /// <summary>
  /// Bank account form; a desired balance differing from the current one is saved as an adjustment
  /// on the linked account.
  /// </summary>
  public class BankFormViewModel : BaseFormViewModel<Bank>, INavigationPage
  {
    private string name = string.Empty;
    private string cbu = string.Empty;
    private string notes = string.Empty;

    private IEnumerable<User> users;
    private IEnumerable<UserAccountPermissionsViewModel> userPermissions;

    private decimal desiredBalance;

    /// <summary>
    /// Obtiene el icono correspondiente a un banco.
    /// </summary>
    public override IconChar Icon => IconChar.University;

    /// <summary>
    /// Obtiene el singular del modelo.
    /// </summary>
    public override string ModelSingular => "Cuenta Bancaria";

    /// <summary>
    /// Obtiene todos los usuarios (con rol distinto a administrador).
    /// </summary>
    public IEnumerable<User> Users => users ??= User
      .Select()
      .WhereNot("Role", UserRole.Admin)
      .Get();

    /// <summary>
    /// Obtiene las opciones de nivel de permiso.
    /// </summary>
    public IEnumerable<PermissionLevelViewModel> PermissionLevels => PermissionLevelViewModel.Options;

    /// <summary>
    /// Obtiene los nombres de los niveles de permiso.
    /// <see cref="PermissionLevels"/> contiene mucha más información que solo los nombres.
    /// </summary>
    public IEnumerable<string> PermissionLevelNames => PermissionLevelViewModel.Options
      .Select(option => option.Name);

    /// <summary>
    /// Obtiene los permisos de cada usuario respecto a la cuenta.
    /// </summary>
    public IEnumerable<UserAccountPermissionsViewModel> UserPermissions => userPermissions ??=
      Users.Select(user => new UserAccountPermissionsViewModel(user, model.Account)).ToList();

    /// <summary>
    /// Obtiene el comando para crear un usuario.
    /// </summary>
    public IRelayCommand CreateUserCommand { get; }

    /// <summary>
    /// Obtiene si hay alguna cajero.
    /// </summary>
    public bool AreAnyCashier => Users.Any();


    /// <summary>
    /// Obtiene o establece el nombre del banco.
    /// </summary>
    [Required(ErrorMessage = "El campo {0} es requerido"), Display(Name = "Nombre")]
    public string Name
    {
      get => name;
      set => SetProperty(ref name, value, true);
    }

    /// <summary>
    /// Obtiene o establece el CBU del banco.
    /// </summary>
    public string Cbu
    {
      get => cbu;
      set => SetProperty(ref cbu, value, true);
    }

    /// <summary>
    /// Obtiene o establece los detalles del banco.
    /// </summary>
    [Display(Name = "Notas")]
    public string Notes
    {
      get => notes;
      set => SetProperty(ref notes, value, true);
    }

    /// <summary>
    /// Obtiene o establece el saldo deseado.
    /// Al guardar los cambios, si el dinero deseado 
    /// es distinto al balance actual, se ajustará.
    /// </summary>
    [Display(Name = "Saldo deseado")]
    public decimal DesiredBalance
    {
      get => desiredBalance;
      set
      {
        if (SetProperty(ref desiredBalance, value))
          OnPropertyChanged(nameof(BalanceInfoText));
      }
    }

    /// <summary>
    /// Obtiene el balance actual de la cuenta.
    /// </summary>
    public decimal CurrentBalance { get; protected set; }

    /// <summary>
    /// Obtiene el texto para <see cref="DesiredBalance"/> 
    /// según si se está creando o editando el modelo.
    /// </summary>
    public string DesiredBalanceInfoText => IsCreating
      ? "Dinero en efectivo con el que comenzará la cuenta de este banco"
      : "Saldo actual de la cuenta: " + CurrentBalance.ToString("C");

    /// <summary>
    /// Obtiene un texto informativo según el balance deseado y el actual.
    /// </summary>
    public string BalanceInfoText => DesiredBalance == CurrentBalance
      ? ""
      : $"Al guardar se creará una transacción de ajuste de cuenta por {DesiredBalance - CurrentBalance:C}.";

    public BankFormViewModel(INavigationService navigationService) : base(navigationService)
    {
      CreateUserCommand = new RelayCommand(() => ViewUsers(navigationService));
    }

    /// <summary>
    /// Asegura que el balance actual del banco no ha cambiado externamente.
    /// De haberlo hecho se lanzará una excepción.
    /// </summary>
    /// <param name="model">El modelo a verificar.</param>
    /// <exception cref="OutdatedAccountBalanceException"></exception>
    private void AssertBalanceHasNotChanged(Bank model)
    {
      // The form's CurrentBalance was read on load; another transaction saved since then would
      // make the adjustment amount wrong.
      decimal actualBalance = model.Account.GetCurrentBalance();

      if (CurrentBalance != actualBalance)
      {
        decimal oldBalance = CurrentBalance;

        // The form is resynced to the real balance before throwing, so a retry starts from current
        // data with no pending adjustment.
        CurrentBalance = actualBalance;
        DesiredBalance = actualBalance;

        OnPropertyChanged(nameof(CurrentBalance));
        OnPropertyChanged(nameof(DesiredBalanceInfoText));
        OnPropertyChanged(nameof(BalanceInfoText));

        throw new OutdatedAccountBalanceException(model.Account, oldBalance, actualBalance);
      }
    }

    /// <inheritdoc />
    protected override Bank CreateModel()
    {
      // Account, initial adjustment and bank row are written in one database transaction, so a
      // failure leaves none of them.
      return DB.Transaction(() =>
      {
        Account account = Account.CreateAccount(AccountType.BankAccount, Name);

        // A zero starting balance creates no adjustment transaction.
        if (DesiredBalance != 0)
          account.CreateAdjustment(DesiredBalance);

        Bank model = new();

        Fill(model);
        // The bank row needs the id of the account created above, so the account is saved first.
        model.AccountId = account.Id;
        model.Save();

        return model;
      });
    }

    /// <inheritdoc />
    protected override void UpdateModel(Bank model)
    {
      DB.Transaction(() =>
      {
        Fill(model);

        model.Account.Name = model.Name;
        model.Account.Save();

        model.Save();

        // The check runs inside the database transaction, so its exception rolls back the name and
        // notes updates too.
        if (CurrentBalance != DesiredBalance)
        {
          AssertBalanceHasNotChanged(model);
          // The desired balance is passed as the target; the shown text describes it as the
          // difference from the current balance.
          model.Account.CreateAdjustment(DesiredBalance);
        }
      });
    }

    private void ViewUsers(INavigationService navigation)
    {
      navigation.Navigate<ConfigUsersViewModel>();
    }

    /// <inheritdoc />
    protected override void Load(Bank model)
    {
      Name = model.Name;
      Cbu = model.Cbu ?? "";
      Notes = model.Notes ?? "";

      // Desired starts equal to current so an untouched form creates no adjustment.
      CurrentBalance = model.Account.GetCurrentBalance();
      DesiredBalance = CurrentBalance;
    }

    /// <inheritdoc />
    protected override void Fill(Bank model)
    {
      model.Name = Name.Trim();
      model.Cbu = Cbu.TrimToNull();
      model.Notes = Notes.TrimToNull();
    }
  }
}
