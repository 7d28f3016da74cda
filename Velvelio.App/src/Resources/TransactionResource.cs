/*
 * Fills in BaseResource's overridable members for transactions. Creating opens HubIndexViewModel
 * with no argument. Editing picks a view model from the transaction's Type: each listed hub kind
 * has its own view model, while Other and any unlisted type go to TransactionDetailsViewModel.
 * Details always use TransactionDetailsViewModel. The display text is built from the Amount.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using System;

namespace Velvelio.App.Resources
{
    public class TransactionResource : BaseResource<Transaction>
    {
        public override string ModelPlural => "Transacciones";
        public override string ModelSingular => "Transacción";

        public override IconChar Icon => IconChar.RightLeft;

        /// <summary>
        /// Creation starts from the hub index rather than a form for a specific transaction type.
        /// </summary>
        public override void NavigateToCreatePage(INavigationService navigation) => navigation.Navigate<HubIndexViewModel>(null);

        public override void NavigateToEditPage(INavigationService navigation, Transaction model)
        {
            // Each hub view model receives the transaction itself as its navigation argument.
            switch (model.Type)
            {
                case TransactionType.Other:
                    navigation.Navigate<TransactionDetailsViewModel>(model);
                    break;
                case TransactionType.CashExtraction:
                    navigation.Navigate<HubCashExtractionViewModel>(model);
                    break;
                case TransactionType.PaymentMethodSettlement:
                    navigation.Navigate<HubPaymentMethodSettlementViewModel>(model);
                    break;
                case TransactionType.ExpensePayment:
                    navigation.Navigate<HubExpensePaymentViewModel>(model);
                    break;
                case TransactionType.CashTransfer:
                    navigation.Navigate<HubCashTransferViewModel>(model);
                    break;
                // A Type value with no case of its own lands here and gets the same details page
                // as Other.
                default:
                    navigation.Navigate<TransactionDetailsViewModel>(model);
                    break;
            }
        }

        public override void NavigateToDetailsPage(INavigationService navigation, Transaction model) => navigation.Navigate<TransactionDetailsViewModel>(model);

        public override EntityViewModel<Transaction> ToViewModelItem(Transaction model) => new TransactionViewModel(model);

        /// <summary>
        /// The Amount is formatted by string interpolation; for example, an amount of 150 gives
        /// "Transacción de 150".
        /// </summary>
        public override string GetDisplayName(Transaction model) => $"Transacción de {model.Amount}";

        /// <summary>
        /// TransactionPolicy returns false for Update, even though an edit route is defined above.
        /// </summary>
        protected override Type Policy { get; } = typeof(TransactionPolicy);
    }
}
