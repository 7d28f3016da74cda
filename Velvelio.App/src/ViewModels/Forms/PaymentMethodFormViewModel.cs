/*
 * Edits a payment method's name and the balance of its account. Load reads the account's current
 * balance and sets the desired balance to it, so the adjustment message stays empty until the user
 * changes the figure. Creating passes the desired balance as the opening amount. Updating renames
 * the method and, when the two balances differ, records an adjustment to the desired figure once
 * the stored balance is confirmed unchanged.
 */
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class PaymentMethodFormViewModel : BaseFormViewModel<PaymentMethod>, INavigationPage
	{

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		[Display(Name = "Saldo deseado")]
		public decimal DesiredBalance
		{
			get => desiredBalance;
			set
			{
				// SetProperty returns false when the value is unchanged, so the message is raised
				// again only on a real change.
				if (SetProperty(ref desiredBalance, value))
					OnPropertyChanged(nameof(BalanceInfoText));
			}
		}
		public decimal CurrentBalance { get; protected set; }

		public string DesiredBalanceInfoText => IsCreating
			? $"Dinero en efectivo con el que comenzará la cuenta de este medio de pago"
			: $"Saldo actual de la cuenta: {CurrentBalance:C}";

		public string BalanceInfoText => DesiredBalance != CurrentBalance
			? $"Al guardar se creará una transacción de ajuste de cuenta por {DesiredBalance - CurrentBalance:C}."
			: "";

		private void AssertBalanceHasNotChanged(PaymentMethod model)
		{
			var modelCurrentBalance = model.Account.GetCurrentBalance();
			var localCurrentBalance = CurrentBalance;

			// A mismatch means the account moved after Load. For example, if 200 was loaded but
			// the account now holds 180, the form resets both balances to 180 and throws instead
			// of adjusting.
			if (localCurrentBalance != modelCurrentBalance)
			{
				CurrentBalance = modelCurrentBalance;
				DesiredBalance = modelCurrentBalance;
				OnPropertyChanged(nameof(CurrentBalance));
				OnPropertyChanged(nameof(DesiredBalanceInfoText));
				OnPropertyChanged(nameof(BalanceInfoText));

				throw new OutdatedAccountBalanceException(
					model.Account, localCurrentBalance, modelCurrentBalance
				);
			}
		}

		public PaymentMethodFormViewModel(INavigationService navigationService) : base(navigationService) { }

		protected override PaymentMethod CreateModel() =>
			PaymentMethod.CreateNewModel(Name, DesiredBalance);

		protected override void UpdateModel(PaymentMethod model)
		{
			model.UpdateModel(Name);

			if (CurrentBalance != DesiredBalance)
			{
				AssertBalanceHasNotChanged(model);
				model.Account.CreateAdjustment(DesiredBalance);
			}
		}

		protected override void Fill(PaymentMethod model)
		{
			model.Name = Name.Trim();
		}

		protected override void Load(PaymentMethod model)
		{
			Name = model.Name;
			CurrentBalance = model.Account.GetCurrentBalance();
			DesiredBalance = CurrentBalance;
		}

		private decimal desiredBalance;
		private string name = string.Empty;
	}
}
