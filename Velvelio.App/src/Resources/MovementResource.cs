/*
 * Configures movements for the shared resource screens. Creating one opens the hub index view,
 * while edit and details are not overridden and throw NotSupportedException from the base.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Hub;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class MovementResource : BaseResource<Movement>
    {
        public override string ModelPlural => "Movimientos";
        public override string ModelSingular => "Movimiento";
        public override IconChar Icon => IconChar.ExchangeAlt;

        protected override Type Policy { get; } = typeof(MovementPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<HubIndexViewModel>();
        }

        public override ViewModels.Entities.EntityViewModel<Movement> ToViewModelItem(Movement model)
            => new ViewModels.Entities.MovementViewModel(model);

        /// <summary>
        /// Combines the amount's default text with the linked account name, so Account must be
        /// loaded.
        /// </summary>
        public override string GetDisplayName(Movement model) 
            => $"Movimiento de {model.Amount} en {model.Account.Name}";
    }
}
