/*
 * Configures payment methods for the shared resource screens: Spanish labels, a credit card icon,
 * the policy type, one form view model for create and edit, a dedicated details view, list item
 * conversion, and the name as display text.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using FontAwesome.Sharp;
using System;

namespace Velvelio.App.Resources
{
    public class PaymentMethodResource : BaseResource<PaymentMethod>
    {
        public override string ModelPlural => "Métodos de pago";
        public override string ModelSingular => "Método de pago";
        public override IconChar Icon => IconChar.CreditCard;

        protected override Type Policy { get; } = typeof(PaymentMethodPolicy);

        public override void NavigateToCreatePage(INavigationService navigation)
        {
            navigation.Navigate<ViewModels.Forms.PaymentMethodFormViewModel>();
        }

        public override void NavigateToEditPage(INavigationService navigation, PaymentMethod model)
        {
            navigation.Navigate<ViewModels.Forms.PaymentMethodFormViewModel>(model);
        }

        public override void NavigateToDetailsPage(INavigationService navigation, PaymentMethod model)
        {
            navigation.Navigate<ViewModels.Details.PaymentMethodDetailsViewModel>(model);
        }

        public override ViewModels.Entities.EntityViewModel<PaymentMethod> ToViewModelItem(PaymentMethod model) =>
            new ViewModels.Entities.PaymentMethodViewModel(model);

        public override string GetDisplayName(PaymentMethod model) => model.Name;

        /// <summary>
        /// Replaces the base plain delete with the model's DeleteCascade, as CashRegisterResource
        /// does; ShowDeletePrompt checks this result before it sends its notification.
        /// </summary>
        protected override bool Delete(PaymentMethod model) => model.DeleteCascade();
    }
}
