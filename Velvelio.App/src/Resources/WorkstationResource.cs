/*
 * Fills in BaseResource's overridable members for workstations. Create and edit share
 * WorkstationFormViewModel, with a null argument for a new workstation and the model when editing.
 * Details open WorkstationDetailsViewModel, list items are WorkstationViewModel wrappers, and the
 * display text is the workstation's Name.
 */
using FontAwesome.Sharp;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using System;

namespace Velvelio.App.Resources
{
    public class WorkstationResource : BaseResource<Models.Workstation>
    {
        public override string ModelPlural => "Puestos";
        public override string ModelSingular => "Puesto";
        public override IconChar Icon => IconChar.Desktop;

        /// <summary>
        /// A create route is defined here even though WorkstationPolicy's Create answers false for
        /// every user.
        /// </summary>
        public override void NavigateToCreatePage(INavigationService navigation) => navigation.Navigate<WorkstationFormViewModel>(null);

        public override void NavigateToEditPage(INavigationService navigation, Models.Workstation model) => navigation.Navigate<WorkstationFormViewModel>(model);

        public override void NavigateToDetailsPage(INavigationService navigation, Models.Workstation model) => navigation.Navigate<WorkstationDetailsViewModel>(model);

        public override EntityViewModel<Models.Workstation> ToViewModelItem(Models.Workstation model) => new WorkstationViewModel(model);

        public override string GetDisplayName(Models.Workstation model) => model.Name;

        /// <summary>
        /// WorkstationPolicy lets only admins update or delete workstations.
        /// </summary>
        protected override Type Policy { get; } = typeof(WorkstationPolicy);
    }


}
