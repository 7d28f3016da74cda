/*
 * A form for a competence with one required name. Load copies the stored name in, and Fill writes
 * it back trimmed.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class CompetenceFormViewModel : BaseFormViewModel<Competence>, INavigationPage
	{
		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		public CompetenceFormViewModel(INavigationService navigationService) : base(navigationService) { }

		protected override void Fill(Competence model)
		{
			// Trim removes only leading and trailing whitespace. Required already rejects text
			// made only of spaces.
			model.Name = Name.Trim();
		}

		protected override void Load(Competence model)
		{
			Name = model.Name;
		}

		private string name = string.Empty;
	}
}
