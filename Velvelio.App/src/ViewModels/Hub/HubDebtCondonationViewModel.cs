/*
 * A form that forgives some or all of a client's debt. Picking a client reloads that client's
 * debts that still have a positive account balance. Picking a debt prefills the amount with what
 * remains unpaid. Saving validates, then inside a database transaction moves the amount out of the
 * debt's account and into the adjustments account, sending the success notification through a
 * batched messenger that is flushed afterwards. A debt passed as the navigation argument is
 * preselected, which freezes the debt list and disables clearing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using SqlKata;

namespace Velvelio.App.ViewModels.Hub
{
	public class HubDebtCondonationViewModel : ObservableValidator, INavigationPage, IDebtSelector
	{
		decimal amount;
		DateTime selectedDate = DateTime.Now;
		string notes = string.Empty;
		ClientViewModel client;
		/// <summary>
		/// The debt currently chosen. Save requires it, and ValidateAmount depends on it.
		/// </summary>
		DebtViewModel debt;
		List<DebtViewModel> debtsList = new List<DebtViewModel>();

		private readonly INavigationService navigationService;
		private readonly IDialogService dialogService;

		public IconChar Icon => IconChar.ExchangeAlt;
		public string Title => "Condonación de deuda de cliente";
		public IRelayCommand SaveCommand { get; }
		public string SaveButtonText => "Guardar condonación de deuda";
		public IRelayCommand CancelCommand { get; }

		[Required]
		public DebtViewModel Debt
		{
			get => debt;
			set
			{
				bool changed = SetProperty(ref debt, value);
				// If a debt is set, use its unpaid amount
				if (changed && value != null)
					Amount = value.UnpaidAmount;
			}
		}

		[Required]
		public ClientViewModel Client
		{
			get => client;
			set
			{
				// Changing the client reloads the debt list, except when a debt was preselected.
				if (SetProperty(ref client, value))
					RefreshDebts();
			}
		}

		public string Notes { get => notes; set => SetProperty(ref notes, value); }

		public List<ClientViewModel> Clients { get; private set; } = new List<ClientViewModel>();
		public IEnumerable<DebtViewModel> DebtsList => debtsList;

		/// <summary>
		/// This command can never execute, because its can-execute check always returns false.
		/// </summary>
		public IRelayCommand NewDebtCommand { get; } = new RelayCommand(() => { }, () => false);
		public IRelayCommand ClearDebtCommand { get; }
		public IRelayCommand<DebtViewModel> SelectDebtCommand { get; }
		public bool DebtIsPreselected { get; private set; } = false;
		public string BusinessName { get; private set; } = string.Empty;

		public HubDebtCondonationViewModel(INavigationService navigationService, IDialogService dialogService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			SaveCommand = new RelayCommand(Save);
			CancelCommand = new RelayCommand(Cancel);
			// Clearing is allowed only when the debt did not come in as the navigation argument.
			ClearDebtCommand = new RelayCommand(() => Debt = null, () => !DebtIsPreselected);
			SelectDebtCommand = new RelayCommand<DebtViewModel>((debt) => Debt = debt);
		}

		void Cancel()
		{
			navigationService.Close(this, false);
		}

		void Save()
		{
			ValidateAllProperties();
			// The explicit null check covers a missing debt even though validation has already
			// run.
			if (HasErrors || Debt is null)
				return;

			// Create the transaction
			DB.Transaction(() =>
			{
				// Create descriptive strings to help identify this transaction in history/reports
				string debtName = Debt.Client.NameWithoutParens;
				// The reference is appended in parentheses when it exists. For example, reference
				// ABC123 gives " (ABC123)".
				string reference = (Debt.Reference is null) ? "" : $" ({Debt.Reference})";

				return new TransactionBuilder(BatchedMessenger.Default)
				{
					Type = TransactionType.AccountAdjustment,
					Description = "Condonación a " + debtName + reference,
					TransactionDate = SelectedDate,
					Notes = Notes,
				}
				.AddMovement(Debt.Model.Account, -Amount)
				.AddMovement(Account.GetAdjustmentsAccount(), Amount)
				.Create();
			});

			BatchedMessenger.Default.Send(new NotificationMessage("La transacción se ha guardado correctamente."));
			// Flushing delivers the queued notification together with any messages the builder
			// queued through the same batched messenger.
			BatchedMessenger.Default.FlushMessages();

			navigationService.Close(this);
		}

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name="Monto")]
		[CustomValidation(typeof(HubDebtCondonationViewModel), nameof(ValidateAmount))]
		public decimal Amount { get => amount; set => SetProperty(ref amount, value, true); }

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Fecha")]
		public DateTime SelectedDate { get => selectedDate; set => SetProperty(ref selectedDate, value, true); }

		/// <summary>
		/// The checks run in order. A missing debt fails first, then an amount above the unpaid
		/// balance, then any positive amount passes. Example: with 500 unpaid, 600 fails, 200
		/// passes, -5 fails as negative and 0 fails as zero.
		/// </summary>
		public static ValidationResult? ValidateAmount(decimal price, ValidationContext context)
		{
			var self = (HubDebtCondonationViewModel)context.ObjectInstance;
			if (self.Debt == null)
				return new ValidationResult("Debes seleccionar una deuda.");

			if (price > self.Debt.UnpaidAmount)
				return new ValidationResult("El monto es mayor al disponible en la deuda.");

			if (price > 0)
				return ValidationResult.Success!;

			if (price < 0)
				return new ValidationResult("El monto no puede ser negativo.");

			return new ValidationResult("El monto no puede ser cero.");
		}

		public void OnNavigatedTo(NavigationEvent e)
		{
			// A client entry with a null model is placed first, ahead of the clients sorted by
			// name.
			Clients = Model<Client>.All()
				.OrderBy(c => c.Name)
				.Select(c => new ClientViewModel(c))
				.Prepend(new ClientViewModel(null))
				.ToList();

			BusinessName = SharedValue.GetBusinessName();

			var debtModel = e.Argument as Debt;
			if (debtModel != null)
			{
				// This flag is set before Debt and Client, so the Client setter's RefreshDebts
				// returns early and the preselected debt is kept.
				DebtIsPreselected = true;
				Debt = new DebtViewModel(debtModel);
				Client = new ClientViewModel(debtModel.Client);
			}
			else
			{
				// This selects the null-model entry at the top of the list. The explicit refresh
				// loads debts even if the Client setter saw no change.
				Client = Clients.FirstOrDefault();
				RefreshDebts();
			}
		}

		void RefreshDebts()
		{
			if (DebtIsPreselected)
				return;

			// Only debts whose joined account has a balance above zero are kept, filtered by the
			// selected client's Id.
			debtsList = Model<Debt>.Select("Debts.*")
				.Where("ClientId", Client?.Id)
				.Join("Accounts", "Accounts.Id", "Debts.AccountId", "=", "inner join")
				.Where("Accounts.BalanceAmount", ">", 0)
				.Get()
				.Select(d => new DebtViewModel(d))
				.ToList();

			// A single matching debt is selected automatically, which also fills in its unpaid
			// amount. With zero or several matches the selection is cleared.
			if (debtsList.Count == 1)
				Debt = DebtsList.First();
			else
				Debt = null;

			// The field was replaced directly, so the change notification for DebtsList has to be
			// raised by hand.
			OnPropertyChanged(nameof(DebtsList));
		}
	}
}
