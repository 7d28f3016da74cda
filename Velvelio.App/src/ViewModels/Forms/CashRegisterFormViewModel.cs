/*
 * Edits a cash register's name and the balance of its cash account. Load copies in the stored name
 * and the account's current balance. It also sets the desired balance to that same figure, so no
 * adjustment is pending at first. On create, the desired balance becomes the opening amount. On
 * update, a desired balance that differs from the loaded one becomes an adjustment on the account,
 * but only after checking that the stored balance has not moved since it was loaded.
 */
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class CashRegisterFormViewModel : BaseFormViewModel<CashRegister>, INavigationPage
	{
		public override string ModelSingular => "Caja";

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		public override IconChar Icon => IconChar.CashRegister;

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

		public decimal CurrentBalance { get; protected set; }

		public string DesiredBalanceInfoText => IsCreating
			? $"Dinero en efectivo con el que comenzará la cuenta de esta caja"
			: $"Saldo actual de la cuenta: {CurrentBalance:C}";

		/// <summary>
		/// Empty when nothing would change. With a current balance of 100 and a desired one of 150,
		/// it announces an adjustment of 50, shown in currency format.
		/// </summary>
		public string BalanceInfoText => DesiredBalance != CurrentBalance
			? $"Al guardar se creará una transacción de ajuste de cuenta por {DesiredBalance - CurrentBalance:C}."
			: "";

		/// <summary>
		/// Rereads the account balance and compares it with the figure taken at Load. A difference
		/// means the data is stale, so the adjustment must not go ahead.
		/// </summary>
		private void AssertBalanceHasNotChanged(CashRegister model)
		{
			var modelCurrentBalance = model.CashAccount.GetCurrentBalance();
			var localCurrentBalance = CurrentBalance;

			if (localCurrentBalance != modelCurrentBalance)
			{
				CurrentBalance = modelCurrentBalance;
				DesiredBalance = modelCurrentBalance;
				// CurrentBalance's setter raises no change event, so the texts that depend on it
				// are refreshed by hand before throwing.
				OnPropertyChanged(nameof(CurrentBalance));
				OnPropertyChanged(nameof(DesiredBalanceInfoText));
				OnPropertyChanged(nameof(BalanceInfoText));

				throw new OutdatedAccountBalanceException(
					model.CashAccount, localCurrentBalance, modelCurrentBalance
				);
			}
		}

		public CashRegisterFormViewModel(INavigationService navigationService) : base(navigationService) { }

		protected override CashRegister CreateModel() =>
			CashRegister.CreateNewModel(Name, DesiredBalance);

		protected override void UpdateModel(CashRegister model)
		{
			model.UpdateModel(Name);

			// The balance check runs only when an adjustment is requested. The name update above
			// is issued before it either way.
			if (CurrentBalance != DesiredBalance)
			{
				AssertBalanceHasNotChanged(model);
				model.CashAccount.CreateAdjustment(DesiredBalance);
			}
		}

		protected override void Fill(CashRegister model)
		{
			model.Name = Name.Trim();
		}

		protected override void Load(CashRegister model)
		{
			Name = model.Name;
			CurrentBalance = model.CashAccount.GetCurrentBalance();
			DesiredBalance = CurrentBalance;
		}

		private decimal desiredBalance;
		private string name = string.Empty;
	}


}
