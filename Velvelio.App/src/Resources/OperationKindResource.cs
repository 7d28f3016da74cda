/*
 * Configures operation kinds for the shared resource screens: Spanish labels, a tag icon and the
 * policy type that the inherited checks query by reflection. One form view model handles create,
 * opened without a model, and edit, opened with the selected one; details have their own view.
 * Items become OperationKindViewModel instances, the name is the display text, and deletion uses
 * the base delete.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class OperationKindResource : BaseResource<OperationKind>
    {
        public override string ModelPlural => "Tipos de Trámite";
        public override string ModelSingular => "Tipo de Trámite";
        public override IconChar Icon => IconChar.Tag;

        protected override Type Policy { get; } = typeof(OperationKindPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.OperationKindFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, OperationKind model)
        {
            navigation.Navigate<ViewModels.Forms.OperationKindFormViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, OperationKind model)
        {
            navigation.Navigate<ViewModels.Details.OperationKindDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<OperationKind> ToViewModelItem(OperationKind model) =>
            new ViewModels.Entities.OperationKindViewModel(model);

        public override string GetDisplayName(OperationKind model) => model.Name;
    }
}
