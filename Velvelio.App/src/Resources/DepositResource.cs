/*
 * Configures client deposits like debts: the hub deposit view handles creation, and edit and
 * details both open the deposit details view with the model.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class DepositResource : BaseResource<Deposit>
    {
        public override string ModelPlural => "Depósitos de clientes";
        public override string ModelSingular => "Depósito de cliente";
        /// <summary>
        /// Evaluates AuthorizedToCreate on each read, so a change in the user or in the policy
        /// result shows up the next time it is read.
        /// </summary>
        public bool CanCreate => AuthorizedToCreate();

        public override IconChar Icon => IconChar.MoneyCheckAlt;

        protected override Type Policy { get; } = typeof(DepositPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Hub.HubDepositViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, Deposit model)
        {
            navigation.Navigate<ViewModels.Details.DepositDetailsViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, Deposit model)
        {
            navigation.Navigate<ViewModels.Details.DepositDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<Deposit> ToViewModelItem(Deposit model) =>
            new ViewModels.Entities.DepositViewModel(model);

        /// <summary>
        /// Built from the transaction id; for example, TransactionId 42 gives "Depósito #42".
        /// </summary>
        public override string GetDisplayName(Deposit model) => $"Depósito #{model.TransactionId}";
    }
}
