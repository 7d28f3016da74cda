/*
 * A form that records a new debt for a client. The client is chosen through a selector that is
 * refreshed each time the page is opened. Saving validates every property, creates the debt with a
 * builder, closes the page, sends a notification and raises Saved with the new debt. A "save and
 * another" command reopens a fresh form only after a successful save.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Selectors;

namespace Velvelio.App.ViewModels.Hub
{
	public class HubDebtViewModel : ObservableValidator, INavigationPage
	{
		/// <summary>
		/// Raised after a successful save, once the page has closed and the notification has been
		/// sent, with the created Debt.
		/// </summary>
		public event EventHandler<FormSavedEventArgs<Debt>>? Saved;

		decimal amount;
		string reference = string.Empty;
		string notes = string.Empty;
		DateTime selectedDate = DateTime.Now;

		private readonly INavigationService navigationService;
		private readonly IDialogService dialogService;

		public IconChar Icon => IconChar.WeightHanging;
		public string Title => "Nueva deuda de cliente";
		public IRelayCommand SaveCommand { get; }
		public IRelayCommand SaveAndOtherCommand { get; }
		public string SaveButtonText => "Generar deuda de cliente";
		public IRelayCommand CancelCommand { get; }

		/// <summary>
		/// This selector supplies both the client model and the name stored for the debt.
		/// </summary>
		public ClientSelectorViewModel ClientSelector { get; } = new ClientSelectorViewModel();

		public HubDebtViewModel(INavigationService navigationService, IDialogService dialogService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			// The lambda drops the bool result so Save fits the parameterless RelayCommand.
			SaveCommand = new RelayCommand(() => { Save(); });
			SaveAndOtherCommand = new RelayCommand(SaveAndOther);
			CancelCommand = new RelayCommand(Cancel);
		}

		void Cancel()
		{
			navigationService.Close(this, false);
		}

		/// <summary>
		/// Returns false without saving when any validation error exists, which lets SaveAndOther
		/// avoid reopening the form.
		/// </summary>
		bool Save()
		{
			ValidateAllProperties();
			if (HasErrors) return false;

			var debt = new DebtBuilder()
			{
				Reference = Reference,
				TransactionDate = SelectedDate,
				Amount = Amount,
				Client = ClientSelector.SelectedItem.Model,
				ClientName = ClientSelector.ClientNameForDatabase,
				Notes = Notes,
			}.Create();

			// The page closes before subscribers to Saved are notified.
			navigationService.Close(this);
			WeakReferenceMessenger.Default.Send(new NotificationMessage("La deuda de cliente fue creada exitosamente"));

			Saved?.Invoke(this, new FormSavedEventArgs<Debt>(debt));
			return true;
		}

		void SaveAndOther()
		{
			// A new form is opened only when the save succeeded, so a failed save keeps the user
			// on the current form with its errors.
			if (Save())
				navigationService.Navigate<HubDebtViewModel>();
		}

		[Display(Name = "Notas"), MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
		public string Notes { get => notes; set => SetProperty(ref notes, value, true); }

		[Display(Name = "Dominio"), MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
		public string Reference { get => reference; set => SetProperty(ref reference, value.ToUpper(), true); }

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Monto")]
		[CustomValidation(typeof(HubDebtViewModel), nameof(ValidateAmount))]
		public decimal Amount { get => amount; set => SetProperty(ref amount, value, true); }

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Fecha")]
		public DateTime SelectedDate { get => selectedDate; set => SetProperty(ref selectedDate, value, true); }

		/// <summary>
		/// Only amounts greater than zero pass.
		/// </summary>
		public static ValidationResult? ValidateAmount(decimal amount, ValidationContext _)
		{
			if (amount <= 0)
				return new ValidationResult("El monto debe ser positivo");

			return ValidationResult.Success;
		}

		public void OnNavigatedTo(NavigationEvent e)
		{
			ClientSelector.Refresh();
		}
	}
}
