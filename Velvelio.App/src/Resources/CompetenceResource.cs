/*
 * Configures competences for the shared resource screens with Spanish labels, a cube icon and its
 * policy type. The same form view model serves create, with no argument, and edit, given the
 * model; details open a dedicated view. The display name, which the delete prompt also shows, is
 * the competence name, and deletion uses the inherited plain delete.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class CompetenceResource : BaseResource<Competence>
    {
        public override string ModelPlural => "Competencias";
        public override string ModelSingular => "Competencia";
        public override IconChar Icon => IconChar.Cube;

        protected override Type Policy { get; } = typeof(CompetencePolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.CompetenceFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, Competence model)
        {
            navigation.Navigate<ViewModels.Forms.CompetenceFormViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, Competence model)
        {
            navigation.Navigate<ViewModels.Details.CompetenceDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<Competence> ToViewModelItem(Competence model) =>
            new ViewModels.Entities.CompetenceViewModel(model);

        public override string GetDisplayName(Competence model) => model.Name;
    }
}
