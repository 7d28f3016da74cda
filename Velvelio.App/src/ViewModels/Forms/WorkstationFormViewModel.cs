/*
 * Edits a workstation's name. The host name is loaded for display, but Fill never writes it back.
 */
using System.ComponentModel.DataAnnotations;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Forms
{
    public class WorkstationFormViewModel : BaseFormViewModel<Workstation>, INavigationPage
    {
        string name = string.Empty;

        public string HostName { get; protected set; } = string.Empty;

        public WorkstationFormViewModel(INavigationService navigationService) : base(navigationService) { }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Nombre")]
        public string Name { get => name; set => SetProperty(ref name, value, true); }

        protected override void Fill(Workstation model)
        {
            // Reads the backing field and stores it through TrimToNull rather than as typed.
            model.Name = name.TrimToNull();
        }

        protected override void Load(Workstation model)
        {
            Name = model.Name;
            HostName = model.HostName;
        }
    }
}
