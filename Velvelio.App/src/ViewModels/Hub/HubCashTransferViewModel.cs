/*
 * A form that moves cash between two cash registers and records it as a single transaction.
 * Picking either register shows its current cash and rechecks the other register, so both fields
 * can report a "same register" error. Saving validates every property first, then builds a
 * transaction that takes the amount out of the source register's cash account and puts the same
 * amount into the target's. On open the page loads all registers and refuses to open when there
 * are fewer than two.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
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

namespace Velvelio.App.ViewModels.Hub
{
    public class HubCashTransferViewModel : ObservableValidator, INavigationPage
	{
		/// <summary>
		/// Transfer amount; ValidateAmount accepts only values greater than zero.
		/// </summary>
		decimal amount;
		string notes = string.Empty;
		CashRegister fromAccount;
		CashRegister toAccount;
		/// <summary>
		/// The two selection lists, filled by OnNavigatedTo.
		/// </summary>
		IList<CashRegister> fromAccountsList = new List<CashRegister>();
		IList<CashRegister> toAccountsList = new List<CashRegister>();
		private readonly INavigationService navigationService;
		private readonly IDialogService dialogService;

		public IconChar Icon => IconChar.ExchangeAlt;
		public string Title => "Movimiento de efectivo entre cajas";
		public IRelayCommand SaveCommand { get; }
		public string SaveButtonText => "Guardar movimiento";
		public IRelayCommand CancelCommand { get; }

		/// <summary>
		/// Text built by the account setters from the chosen register's current cash balance. It is
		/// raised by hand because this property has no notifying setter.
		/// </summary>
		public string FromAccountInfoText { get; private set; } = "";
		public string ToAccountInfoText { get; private set; } = "";

		public HubCashTransferViewModel(INavigationService navigationService, IDialogService dialogService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			SaveCommand = new RelayCommand(Save);
			CancelCommand = new RelayCommand(Cancel);
		}

		void Cancel()
		{
			navigationService.Close(this, false);
		}

		void Save()
		{
			// Validation runs over every property, so untouched fields such as a never-picked
			// register also report Required errors before anything is written.
			ValidateAllProperties();
			if (HasErrors) return;

			new TransactionBuilder()
			{
				// The two movements are -Amount and +Amount, so they net to zero. For example,
				// moving 100 gives -100 on the source register and +100 on the target.
				Type = TransactionType.CashTransfer,
				Description = $"Paso de efectivo de {FromAccount.Name} a {ToAccount.Name}",
				Notes = Notes.TrimToNull(),
			}
			.AddMovement(FromAccount.CashAccount, -Amount)
			.AddMovement(ToAccount.CashAccount, +Amount)
			.Create();

			// The page closes before the success notification is sent.
			navigationService.Close(this);
			WeakReferenceMessenger.Default.Send(new NotificationMessage("La transacción fue creada exitosamente"));
		}

		public IList<CashRegister> FromAccountsList
		{
			get => fromAccountsList;
			protected set => SetProperty(ref fromAccountsList, value);
		}

		public IList<CashRegister> ToAccountsList
		{
			get => toAccountsList;
			protected set => SetProperty(ref toAccountsList, value);
		}

		[Display(Name = "Notas"), MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
		public string Notes { get => notes; set => SetProperty(ref notes, value, true); }

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Cuenta de origen")]
		[CustomValidation(typeof(HubCashTransferViewModel), nameof(ValidateAccounts))]
		public CashRegister FromAccount
		{
			get => fromAccount;
			set
			{
				if (SetProperty(ref fromAccount, value, true))
				{
					// The balance is read when a register is picked and is not refreshed later.
					decimal balance = value.CashAccount.GetCurrentBalance();
					FromAccountInfoText = $"Efectivo actual: {balance:C}";
					OnPropertyChanged(nameof(FromAccountInfoText));

					// Revalidating the other side clears or raises its "same register" error.
					// Without this, only the field just edited would change its error state.
					ValidateProperty(ToAccount, nameof(ToAccount));
				}
			}
		}

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Cuenta de destino")]
		[CustomValidation(typeof(HubCashTransferViewModel), nameof(ValidateAccounts))]
		public CashRegister ToAccount
		{
			get => toAccount;
			set
			{
				if (SetProperty(ref toAccount, value, true))
				{
					decimal balance = value.CashAccount.GetCurrentBalance();
					ToAccountInfoText = $"Efectivo actual: {balance:C}";
					OnPropertyChanged(nameof(ToAccountInfoText));

					// This mirrors the FromAccount setter so that both fields stay consistent.
					ValidateProperty(FromAccount, nameof(FromAccount));
				}
			}
		}

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Monto")]
		[CustomValidation(typeof(HubTransactionEditSimpleViewModel), nameof(ValidateAmount))]
		public decimal Amount { get => amount; set => SetProperty(ref amount, value, true); }
		
		/// <summary>
		/// Zero and negative amounts are rejected, so 0 fails and 0.01 passes.
		/// </summary>
		public static ValidationResult? ValidateAmount(decimal amount, ValidationContext _)
		{
			if (amount <= 0)
				return new ValidationResult("El monto debe ser positivo");

			return ValidationResult.Success;
		}

		/// <summary>
		/// This validator is shared by both account properties. The value passed in is ignored, and
		/// both registers are read from the instance.
		/// </summary>
		public static ValidationResult? ValidateAccounts(CashRegister _, ValidationContext context)
		{
			var self = (HubCashTransferViewModel)context.ObjectInstance;

			// Check that we have the source and target accounts already
			if (self.FromAccount is null || self.ToAccount is null)
				return ValidationResult.Success;
			
			// Two registers for which Is returns true are rejected on each field that runs this
			// check.
			if (self.FromAccount.Is(self.ToAccount))
				return new ValidationResult("Las cajas no pueden ser las mismas");

			return ValidationResult.Success;
		}

		public void OnNavigatedTo(NavigationEvent e)
		{
			// Both lists get the same list instance, ordered by Name.
			var cashRegisters = CashRegister.NewQuery().OrderBy(nameof(CashRegister.Name)).Get().ToList();
			FromAccountsList = cashRegisters;
			ToAccountsList = cashRegisters;

			// With zero or one register a transfer is impossible, so navigation is stopped and a
			// dialog explains how to create another register.
			if (cashRegisters.Count < 2)
			{
				e.PreventNavigation();
				dialogService.ShowInfo("Se requiere que haya al menos dos cajas en el sistema para poder hacer un movimiento de efectivo entre cajas. Puedes crear una nueva caja desde la pantalla de \"Cajas\" en configuración.", "No hay suficientes cajas en el sistema");
			}
		}
	}
}
