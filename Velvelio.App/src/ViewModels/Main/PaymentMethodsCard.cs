/*
 * Dashboard card that lists payment methods. Load fetches each method with its account and wraps
 * it in a PaymentMethodViewModel. It orders the list by current balance from largest to smallest,
 * sums those balances into Total, and then announces both properties. Title and Subtitle keep
 * their initial text because Load never changes them. The command only navigates to the payment
 * method settlement hub and needs no loaded data.
 */
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using Velvelio.Database.Eloquent;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Main
{
    public class PaymentMethodsCard : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private readonly INavigationService navigationService;

        public decimal Total { get; private set; } = 0;
        public IRelayCommand OpenSettlementCommand { get; private set; }
        public IReadOnlyList<PaymentMethodViewModel> PaymentMethodsList { get; private set; } = new List<PaymentMethodViewModel>();
        public string Title { get; private set; } = "Métodos de pago";
        public string Subtitle { get; private set; } = "Importes sin liquidar";

        public PaymentMethodsCard(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            OpenSettlementCommand = new RelayCommand(OpenSettlement);
        }

        public void Load()
        {
            PaymentMethodsList = PaymentMethod.Select(new string[] { "PaymentMethods.*" })
                .WithRelation(nameof(PaymentMethod.Account))
                .Get().Select(b => new PaymentMethodViewModel(b)).OrderByDescending(e => e.CurrentBalanceAmount).ToList();
            Total = PaymentMethodsList.Sum(b => b.CurrentBalanceAmount);
            OnPropertyChanged(nameof(PaymentMethodsList));
            OnPropertyChanged(nameof(Total));
        }

        private void OpenSettlement() =>
            navigationService.Navigate<HubPaymentMethodSettlementViewModel>();
    }
}
