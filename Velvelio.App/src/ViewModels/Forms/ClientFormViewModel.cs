/*
 * Edits a client's identity, tax, address and contact fields. Load copies a stored client into
 * string properties, turning missing values into empty text. Fill writes them back, trimming the
 * name and passing the optional fields through TrimToNull. Phone, fax, mobile and email run a
 * format check on each set. Among the remaining fields, only Name has a validation rule, and that
 * rule is Required.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class ClientFormViewModel : BaseFormViewModel<Client>, INavigationPage
	{

		/// <summary>
		/// This is the only required field. Its setter validates on each change, so the error
		/// appears while the user types.
		/// </summary>
		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		[Display(Name = "Cuit")]
		public string Cuit
		{
			get => cuit;
			set => SetProperty(ref cuit, value, true);
		}

		[Display(Name = "Régimen Fiscal")]
		public string TaxRegime
		{
			get => taxRegime;
			set => SetProperty(ref taxRegime, value, true);
		}

		[Display(Name = "Notas")]
		public string Notes
		{
			get => notes;
			set => SetProperty(ref notes, value, true);
		}

		[Display(Name = "Dirección")]
		public string Address
		{
			get => address;
			set => SetProperty(ref address, value, true);
		}

		[Display(Name = "Código Postal")]
		public string ZipCode
		{
			get => zipCode;
			set => SetProperty(ref zipCode, value, true);
		}

		[Display(Name = "Ciudad")]
		public string City
		{
			get => city;
			set => SetProperty(ref city, value, true);
		}

		[Display(Name = "Provincia")]
		public string State
		{
			get => state;
			set => SetProperty(ref state, value, true);
		}

		/// <summary>
		/// Phone, Fax and Mobile accept only phone-formatted text; validation runs on every set
		/// because SetProperty is called with validate true. Empty text is kept as null, which
		/// the attributes accept, so these fields stay optional.
		/// </summary>
		[Phone(ErrorMessage = "Debe ser un número de teléfono válido")]
		[Display(Name = "Teléfono")]
		public string Phone
		{
			get => phone;
			// Only the exact empty string becomes null. Whitespace-only text is kept as typed
			// until Fill applies TrimToNull to it.
			set => SetProperty(ref phone, value == "" ? null : value, true);
		}

		[Phone(ErrorMessage = "Debe ser un número de teléfono válido")]
		[Display(Name = "Fax")]
		public string Fax
		{
			get => fax;
			set => SetProperty(ref fax, value == "" ? null : value, true);
		}

		[Phone(ErrorMessage = "Debe ser un número de teléfono válido")]
		[Display(Name = "Celular")]
		public string Mobile
		{
			get => mobile;
			set => SetProperty(ref mobile, value == "" ? null : value, true);
		}

		[EmailAddress(ErrorMessage = "Debe ser una dirección de email válida")]
		[Display(Name = "Email")]
		public string Email
		{
			get => email;
			set => SetProperty(ref email, value == "" ? null : value, true);
		}

		public override string ModelSingular => "Cliente";

		public override IconChar Icon => IconChar.Users;

		public ClientFormViewModel(INavigationService navigationService) : base(navigationService) { }

		/// <summary>
		/// Name is trimmed but never turned into null, which matches its Required rule. Every other
		/// field copied here goes through TrimToNull instead.
		/// </summary>
		protected override void Fill(Client model)
		{
			model.Name = Name.Trim();
			model.Cuit = Cuit.TrimToNull();
			model.TaxRegime = TaxRegime.TrimToNull();
			model.Address = Address.TrimToNull();
			model.ZipCode = ZipCode.TrimToNull();
			model.City = City.TrimToNull();
			model.State = State.TrimToNull();
			model.Phone = Phone.TrimToNull();
			model.Fax = Fax.TrimToNull();
			model.Mobile = Mobile.TrimToNull();
			model.Email = Email.TrimToNull();
		}

		/// <summary>
		/// Null stored values load as empty strings so the bound text fields never see null;
		/// the phone and email setters keep them as null.
		/// </summary>
		protected override void Load(Client model)
		{
			Name = model.Name;
			Cuit = model.Cuit ?? "";
			TaxRegime = model.TaxRegime ?? "";
			Address = model.Address ?? "";
			ZipCode = model.ZipCode ?? "";
			City = model.City ?? "";
			State = model.State ?? "";
			Phone = model.Phone ?? "";
			Fax = model.Fax ?? "";
			Mobile = model.Mobile ?? "";
			Email = model.Email ?? "";
		}

		/// <summary>
		/// Most backing fields start as empty strings, so bound text boxes never receive null.
		/// </summary>
		private string name = string.Empty;
		private string cuit = string.Empty;
		private string taxRegime = string.Empty;
		private string notes  = string.Empty;
		private string address = string.Empty;
		private string zipCode = string.Empty;
		private string city = string.Empty;
		private string state = string.Empty;
		/// <summary>
		/// The four contact fields start as null, which is the same value their setters store for
		/// empty text, so a new client shows no value.
		/// </summary>
		private string phone;
		private string fax;
		private string mobile;
		private string email;
	}
}
