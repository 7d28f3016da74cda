/*
 * Presents one payment of a sale: its amount, a Spanish label and an icon chosen by payment type,
 * and cash received and change figures read from the parent sale. It also has a command that
 * navigates to the related account, payment method, deposit or debt. SaleViewModel passes itself
 * as the parent, so payments built there share one sale instance. Otherwise the parent is built on
 * first access to Sale.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Masters;
using System;

namespace Velvelio.App.ViewModels.Entities
{
    public class SalePaymentViewModel : EntityViewModel<SalePayment>
    {
        private SaleViewModel sale;

        public string DisplayId => Model.Movement.DisplayId;
        public decimal Amount => Model.Amount;
        public bool AmountIsNegative => Amount < 0;
        public SalePaymentType Type => Model.Type;

        /// <summary>
        /// A PaymentMethod entry with no PaymentMethod falls back to the account name. The deposit,
        /// debt and deposit-refund cases dereference Model.Deposit or Model.Debt, so those must be
        /// loaded for those types. Unknown types read "Otro".
        /// </summary>
        public string Label => this.Type switch
        {
            SalePaymentType.Cash => "Efectivo",
            SalePaymentType.PaymentMethod => Model.PaymentMethod?.Name ?? this.Account.Name,
            SalePaymentType.Deposit => $"Depósito #{Model.Deposit.TransactionId}",
            SalePaymentType.Debt => $"Deuda {Model.Debt.DisplayId}",
            SalePaymentType.CashRefund => "Reembolso en efectivo",
            SalePaymentType.DepositRefund => $"Reembolso en depósito #{Model.Deposit.TransactionId}",
            _ => "Otro"
        };
        public IconChar Icon => this.Type switch
        {
            SalePaymentType.Cash => IconChar.CashRegister,
            SalePaymentType.PaymentMethod => IconChar.CreditCard,
            SalePaymentType.Deposit => IconChar.MoneyCheckAlt,
            SalePaymentType.Debt => IconChar.WeightHanging,
            SalePaymentType.CashRefund => IconChar.CashRegister,
            SalePaymentType.DepositRefund => IconChar.MoneyCheckAlt,
            _ => IconChar.DollarSign
        };
        public AccountViewModel Account { get; }
        public IRelayCommand OpenDetailsCommand { get; }

        /// <summary>
        /// Builds and keeps a parent from Model.Sale only when none was supplied.
        /// </summary>
        public SaleViewModel Sale => sale ??= new SaleViewModel(this.Model.Sale);

        public SalePaymentViewModel(SalePayment model, SaleViewModel sale = null) : base(model)
        {
            this.sale = sale;
            // Reads the movement's account eagerly, so Model.Movement must be loaded before
            // construction.
            this.Account = new AccountViewModel(model.Movement.Account);
            this.OpenDetailsCommand = new RelayCommand(OpenDetails);
        }
        /// <summary>
        /// Overload for a raw Sale; each call wraps it in its own new SaleViewModel.
        /// </summary>
        public SalePaymentViewModel(SalePayment model, Sale sale) : this(model, new SaleViewModel(sale))
        {
            
        }
        /// <summary>
        /// Cash details show only for cash payments whose sale recorded a positive received amount.
        /// For example, 0 or a negative received amount hides them. Reading Sale here may build the
        /// parent.
        /// </summary>
        public bool ShowCashDetails => Type == SalePaymentType.Cash && this.Sale.CashReceivedAmount > 0;
        public decimal CashReceivedAmount => Sale.CashReceivedAmount;
        public decimal CashChangeGivenAmount => Sale.CashChangeGivenAmount;

        private void OpenDetails()
        {
            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();
            // Cash payments and cash refunds both open the account's transaction list, and deposit
            // payments and deposit refunds both open the deposit. Types not listed in the switch
            // do nothing.
            switch (Type)
            {
                case SalePaymentType.Cash:
                    navigationService.Navigate<AccountTransactionsMasterViewModel>(Account.Model);
                    break;
                case SalePaymentType.PaymentMethod:
                    navigationService.Navigate<PaymentMethodDetailsViewModel>(Model.PaymentMethod);
                    break;
                case SalePaymentType.Deposit:
                    navigationService.Navigate<DepositDetailsViewModel>(Model.Deposit);
                    break;
                case SalePaymentType.Debt:
                    navigationService.Navigate<DebtDetailsViewModel>(Model.Debt);
                    break;
                case SalePaymentType.CashRefund:
                    navigationService.Navigate<AccountTransactionsMasterViewModel>(Account.Model);
                    break;
                case SalePaymentType.DepositRefund:
                    navigationService.Navigate<DepositDetailsViewModel>(Model.Deposit);
                    break;
            }
        }
    }
}
