/*
 * A form for an operation kind with one required name, shown as "Tipo de Trámite". Load copies the
 * stored name in, and Fill writes it back trimmed.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class OperationKindFormViewModel : BaseFormViewModel<OperationKind>, INavigationPage
	{
		public override string ModelSingular => "Tipo de Trámite";

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		public OperationKindFormViewModel(INavigationService navigationService) : base(navigationService) { }

		protected override void Fill(OperationKind model)
		{
			// Trim removes only surrounding whitespace. Inner spacing is kept as typed.
			model.Name = Name.Trim();
		}

		protected override void Load(OperationKind model)
		{
			Name = model.Name;
		}

		private string name = string.Empty;
	}
}
