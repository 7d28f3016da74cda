/*
 * Edits a supplier's name, settlement period and account balance. Load takes in the name and uses
 * the account's current balance as both the current and the desired balance. It also selects the
 * option from SettlementPeriodsList whose value matches the stored period. Create, update and Fill
 * map the selected option back to its value, using SettlementPeriod.Undefined when nothing is
 * selected. On update, a desired balance that differs from the loaded one becomes an account
 * adjustment, but only after confirming the stored balance has not changed in the meantime.
 */
using Velvelio.App.Exceptions;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using System.Collections.Generic;
using System.Linq;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class SupplierFormViewModel : BaseFormViewModel<Supplier>, INavigationPage
	{
		public IEnumerable<SettlementPeriodViewModel> SettlementPeriodsList { get; } = SettlementPeriodViewModel.All;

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
				if (SetProperty(ref desiredBalance, value))
					OnPropertyChanged(nameof(BalanceInfoText));
			}
		}
		public decimal CurrentBalance { get; protected set; }

		public SettlementPeriodViewModel SettlementPeriod
		{
			get => settlementPeriod;
			set => SetProperty(ref settlementPeriod, value);
		}

		public string DesiredBalanceInfoText => IsCreating
			? $"Dinero en efectivo con el que comenzará la cuenta de este organismo"
			: $"Saldo actual de la cuenta: {CurrentBalance:C}";

		/// <summary>
		/// Shows the signed difference in currency format. For example, a current balance of 500
		/// and a desired one of 420 announces an adjustment of -80, while equal balances give empty
		/// text.
		/// </summary>
		public string BalanceInfoText => DesiredBalance != CurrentBalance
			? $"Al guardar se creará una transacción de ajuste de cuenta por {DesiredBalance - CurrentBalance:C}."
			: "";

		public SupplierFormViewModel(INavigationService navigationService) : base(navigationService) { }

		private void AssertBalanceHasNotChanged(Supplier model)
		{
			var modelCurrentBalance = model.Account.GetCurrentBalance();
			var localCurrentBalance = CurrentBalance;

			// On a mismatch, the form takes the fresh balance as both figures and refreshes the
			// bound texts. It then throws, so UpdateModel never reaches CreateAdjustment.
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

		protected override Supplier CreateModel()
		{
			var value = SettlementPeriod?.Value ?? Models.SettlementPeriod.Undefined;
			return Supplier.CreateNewModel(Name, value, DesiredBalance);
		}

		protected override void UpdateModel(Supplier model)
		{
			var value = SettlementPeriod?.Value ?? Models.SettlementPeriod.Undefined;
			model.UpdateModel(Name, value);

			if (CurrentBalance != DesiredBalance)
			{
				AssertBalanceHasNotChanged(model);
				model.Account.CreateAdjustment(DesiredBalance);
			}
		}

		protected override void Fill(Supplier model)
		{
			model.Name = Name.Trim();
			model.SettlementPeriod = SettlementPeriod?.Value ?? Models.SettlementPeriod.Undefined;
		}

		protected override void Load(Supplier model)
		{
			Name = model.Name;
			CurrentBalance = model.Account.GetCurrentBalance();
			DesiredBalance = CurrentBalance;
			// If no option matches the stored period, the selection falls back to the first entry
			// in the list rather than staying empty.
			SettlementPeriod = SettlementPeriodsList
				.FirstOrDefault(x => x.Value == model.SettlementPeriod)
				?? SettlementPeriodsList.First();
		}

		private decimal desiredBalance;
		private SettlementPeriodViewModel? settlementPeriod;

		private string name = string.Empty;
	}
}
