/*
 * Drives the payments table of a sale: a cash entry plus a list of payment lines whose sum is kept
 * in step with the products total. Line, cash and collection events feed rebalancing rules that
 * move the remainder between cash and a single other line. The missing amount is then pushed to
 * every row and TotalChanged is raised. One deposit option and one debt option are shared by all
 * lines, and payment methods are listed from the database. FillFromSale loads a saved sale's
 * payments, and FillSaleBuilder writes them back out.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Collections;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentsTableViewModel : ObservableRecipient, IMoneyTable, IRecipient<EntityChangedMessage<PaymentMethod>>
    {
        private IEnumerable<IPaymentOption> optionsList = new List<IPaymentOption>();
        public IEnumerable<IPaymentOption> OptionsList
        {
            get => optionsList;
            set => SetProperty(ref optionsList, value);
        }

        private IList<DepositViewModel> depositsList = new List<DepositViewModel>();
        public IList<DepositViewModel> DepositsList
        {
            get => depositsList;
            set => SetProperty(ref depositsList, value);
        }

        /// <summary>
        /// The table owns these lines; removed ones are disposed in Payments_CollectionChanged.
        /// </summary>
        private readonly NotifyErrorCollection<PaymentViewModel> payments = new();
        public IReadOnlyNotifyErrorCollection<PaymentViewModel> Payments => payments;

        /// <summary>
        /// Everything paid so far: the line amounts plus cash.
        /// </summary>
        public decimal Total => Payments.Sum(p => p.Amount) + CashPayment.Amount;

        public event EventHandler TotalChanged;
        public event EventHandler ErrorsChanged;

        public IRelayCommand<PaymentViewModel> DeleteCommand { get; }

        public CashPaymentViewModel CashPayment { get; set; }

        /// <summary>
        /// The last products total seen from the sale context, which is the target the payments
        /// should add up to.
        /// </summary>
        private decimal saleLinesTotalAmount;

        private readonly PaymentDepositOption depositOption;
        private readonly PaymentDebtOption debtOption;
        private readonly ISaleContext saleContext;

        public PaymentsTableViewModel(ISaleContext saleContext)
        {
            this.saleContext = saleContext;
            // Single option instances shared by every line, so deposit selections are tracked in
            // one place.
            depositOption = new PaymentDepositOption(saleContext);
            debtOption = new PaymentDebtOption(saleContext);
            CashPayment = new CashPaymentViewModel();
            CashPayment.PropertyChanged += CashPayment_PropertyChanged;
            payments.ItemPropertyChanged += Payments_ItemPropertyChanged;
            payments.ErrorsChanged += (object sender, DataErrorsChangedEventArgs e) => OnErrorsChanged();
            Payments.CollectionChanged += Payments_CollectionChanged;
            DeleteCommand = new RelayCommand<PaymentViewModel>(Delete);
            // Added after the handlers are attached, so CollectionChanged sets the cash amount for
            // this first line.
            payments.Add(new PaymentViewModel());
            this.saleContext.ProductsTotalChanged += SaleContext_ProductsTotalChanged;
        }

        private void SaleContext_ProductsTotalChanged(object sender, EventArgs e)
        {
            decimal newTotal = saleContext.ProductsTotal;
            // Acts only on an actual change. While the sole line is still unused, cash takes the
            // whole total, e.g. products at 150 make cash 150.
            if (saleLinesTotalAmount != newTotal)
            {
                saleLinesTotalAmount = newTotal;
                if (Payments.Count == 1 && Payments[0].IsIgnored)
                {
                    CashPayment.Amount = saleLinesTotalAmount;
                }
                OnPropertyChanged(nameof(TotalAmountIsValid));
                OnMissingAmountChanged();
            }
        }

        private void OnTotalChanged()
        {
            OnPropertyChanged(nameof(Total));
            OnMissingAmountChanged();
            OnPropertyChanged(nameof(TotalAmountIsValid));
            TotalChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CashPayment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CashPaymentViewModel.Amount))
            {
                OnTotalChanged();
            }
        }

        private void Payments_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PaymentViewModel payment = (PaymentViewModel)sender;
            if (e.PropertyName == nameof(PaymentViewModel.Amount))
            {
                OnItemAmountChanged(payment);
                OnTotalChanged();
            }
            else if (e.PropertyName == nameof(PaymentViewModel.Option))
            {
                OnItemOptionChanged(payment);
            }
            else if (e.PropertyName == nameof(PaymentViewModel.IsEmpty))
            {
                // Keeps one blank line available: once the last empty line is filled, a new one is
                // appended.
                if (!payment.IsEmpty && !Payments.Any(l => l.IsEmpty))
                {
                    AddEmptyLine();
                }
            }
        }

        private void OnItemOptionChanged(PaymentViewModel payment)
        {
            if (payments.Count == 1 && CashPayment.Amount == saleLinesTotalAmount)
            {
                decimal swap = CashPayment.Amount;
                CashPayment.Amount = 0;
                payment.Amount = swap;
            }
        }

        /// <summary>
        /// After a line's amount changes, the remainder goes to the one other line with an amount
        /// when there is no cash; otherwise it goes to cash if cash holds anything. Example: with a
        /// total of 300 on line A, the user types 100 on line B, so A becomes 200. A's change then
        /// sets B to 100, which is unchanged, so the chain stops. A remainder below zero is clamped
        /// to 0 by the line.
        /// </summary>
        private void OnItemAmountChanged(PaymentViewModel payment)
        {
            List<PaymentViewModel> paymentsWithAmount = Payments
                .Where(p => p.Amount != 0 && p != payment).ToList();
            if (paymentsWithAmount.Count == 1 && CashPayment.Amount == 0)
            {
                paymentsWithAmount[0].Amount = saleLinesTotalAmount - payment.Amount;
            }
            else if (CashPayment.Amount > 0)
            {
                CashPayment.Amount = saleLinesTotalAmount - payment.Amount;
            }
        }

        /// <summary>
        /// Removed lines are disposed here, so a line taken out of the collection must not be
        /// re-added. When one line remains, cash is reset to the full products total.
        /// </summary>
        private void Payments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (PaymentViewModel item in e.OldItems.OfType<PaymentViewModel>())
                {
                    item.Dispose();
                }
            }
            if (payments.Count == 1)
            {
                CashPayment.Amount = saleLinesTotalAmount;
            }
            OnTotalChanged();
            OnErrorsChanged();
        }

        private void AddEmptyLine()
        {
            payments.Add(new PaymentViewModel());
        }

        /// <summary>
        /// At least one line always stays, and a null line is ignored.
        /// </summary>
        protected void Delete(PaymentViewModel line)
        {
            if (line != null && payments.Count > 1)
            {
                payments.Remove(line);
            }
        }

        /// <summary>
        /// Activating the deposit option lets it receive deposit change messages. The options list
        /// is rebuilt on each activation.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            depositOption.IsActive = true;
            RefreshOptionsList();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            depositOption.IsActive = false;
        }

        /// <summary>
        /// Lists payment methods first, then deposit and debt. A new option object is created for
        /// each method on every refresh.
        /// </summary>
        public void RefreshOptionsList()
        {
            OptionsList = PaymentMethod.All()
                .Select(p => (IPaymentOption)new PaymentPaymentMethodOption(p))
                .Append(depositOption)
                .Append(debtOption)
                .ToList();
        }

        /// <summary>
        /// Fix-ups are set first so the deposits this sale used are loaded with the amounts it
        /// took. Cash payments are summed into the cash entry and every other type becomes a line.
        /// Cash is set after the lines, so the sale's own cash amount is what remains.
        /// </summary>
        public void FillFromSale(Sale sale)
        {
            depositOption.SetFixUpSale(sale);
            decimal cashAmount = 0;
            foreach (SalePayment payment in sale.SalePayments)
            {
                if (payment.Type == SalePaymentType.Cash)
                {
                    cashAmount += payment.Amount;
                }
                else if (payment.Type == SalePaymentType.Deposit)
                {
                    AddDeposit(payment.Deposit, payment.Amount);
                }
                else if (payment.Type == SalePaymentType.Debt)
                {
                    AddDebt(payment.Amount);
                }
                else if (payment.Type == SalePaymentType.PaymentMethod)
                {
                    AddPaymentMethod(payment.PaymentMethod, payment.Amount);
                }
            }
            CashPayment.Amount = cashAmount;
            CashPayment.CashReceivedAmount = sale.CashReceivedAmount;
        }

        public void FillSaleBuilder(SaleBuilder builder)
        {
            // Cash goes first, then each line in table order. An invalid line throws, and ignored
            // lines add nothing.
            CashPayment.FillSaleBuilder(builder);
            foreach (PaymentViewModel line in Payments)
            {
                line.FillSaleBuilder(builder);
            }
        }

        /// <summary>
        /// The missing amount is the products total minus what is paid, e.g. 500 - 420 = 80.
        /// Overpaying gives a negative value.
        /// </summary>
        private void OnMissingAmountChanged()
        {
            decimal missingAmount = saleLinesTotalAmount - Total;
            CashPayment.MissingAmount = missingAmount;
            foreach (PaymentViewModel line in Payments)
            {
                line.MissingAmount = missingAmount;
            }
        }

        public string ErrorMessage => payments.ErrorMessage;

        private void OnErrorsChanged()
        {
            OnPropertyChanged(nameof(ErrorMessage));
            ErrorsChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(TotalAmountIsValid));
        }

        /// <summary>
        /// Any text in the collection's error message counts as an error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(payments.ErrorMessage);

        /// <summary>
        /// Reached only while active. Any payment method change rebuilds the option list.
        /// </summary>
        public void Receive(EntityChangedMessage<PaymentMethod> message)
        {
            RefreshOptionsList();
        }

        /// <summary>
        /// True only when there are no errors and a non-zero paid total equals the products total,
        /// e.g. 250 against 250. Every other case yields null, never false.
        /// </summary>
        public bool? TotalAmountIsValid
        {
            get
            {
                if (!HasErrors && saleLinesTotalAmount == Total && Total != 0)
                {
                    return true;
                }
                return null;
            }
        }

        /// <summary>
        /// Details are built with the deposit before the amount is set, so the amount is validated
        /// against them. The line is added to the table last.
        /// </summary>
        public void AddDeposit(Deposit deposit, decimal usedAmount)
        {
            PaymentViewModel payment = new();
            payment.Details = depositOption.ToLineDetails(payment, deposit);
            payment.Amount = usedAmount;
            payments.Add(payment);
        }

        /// <summary>
        /// Uses the deposit's whole available amount.
        /// </summary>
        public void AddDeposit(Deposit deposit)
            => AddDeposit(deposit, deposit.AvailableAmount);

        public void AddDebt(decimal amount)
        {
            // Option and amount are set in the initializer, before the line joins the collection.
            payments.Add(new PaymentViewModel { Option = debtOption, Amount = amount });
        }

        public void AddPaymentMethod(PaymentMethod paymentMethod, decimal amount)
        {
            payments.Add(new PaymentViewModel { Option = new PaymentPaymentMethodOption(paymentMethod), Amount = amount });
        }
    }
}
