/*
 * Payment-line details for paying out of a client deposit. They keep the chosen deposit in step
 * with a shared deposits-list context: selecting reports the new deposit to the context and
 * deselecting reports the old one. The context pushes list changes and invalidation requests back
 * through two events. Choosing a deposit copies its available amount into the line and revalidates
 * the line. Dispose must be called when the line goes away, to drop both subscriptions and release
 * the held deposit.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Builders;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Hub;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Velvelio.App.ViewModels.Controls;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class PaymentDepositDetails : FullyObservableValidator, IPaymentDetails, INotifyDataErrorInfo, IDisposable, IDepositSelector
    {
        private DepositViewModel deposit;
        private readonly IDepositsListContext depositsListContext;
        private IReadOnlyList<DepositViewModel> depositsList;
        private readonly ISaleContext saleContext;
        /// <summary>
        /// Set by Dispose, so a deposit editor that saves later can no longer change this object's
        /// selection.
        /// </summary>
        private bool disposed;
        public IPaymentOption Option { get; }
        public IRelayCommand ClearDepositCommand { get; }
        public IRelayCommand<DepositViewModel> SelectDepositCommand { get; }
        public PaymentViewModel Line { get; }
        public IRelayCommand NewDepositCommand { get; }
        public PaymentDepositDetails(IPaymentOption option, PaymentViewModel line, IDepositsListContext depositsListContext, ISaleContext saleContext)
        {
            Option = option;
            Line = line;
            this.depositsListContext = depositsListContext;
            this.saleContext = saleContext;
            this.depositsListContext.DepositsListChanged += DepositsListProvider_DepositsListChanged;
            this.depositsListContext.DepositInvalidationRequested += DepositsListProvider_DepositInvalidationRequested;

            depositsList = depositsListContext.DepositsList;

            // With exactly one deposit available it is preselected; with none or several the user
            // must pick.
            if (depositsList.Count == 1)
            {
                Deposit = depositsList[0];
            }

            ClearDepositCommand = new RelayCommand(() =>
            {
                Deposit = null;
            });

            SelectDepositCommand = new RelayCommand<DepositViewModel>(deposit =>
            {
                Deposit = deposit;
            });

            NewDepositCommand = new RelayCommand(NewDeposit);
        }

        private void NewDeposit()
        {
            var request = new HubDepositViewModel.Request()
            {
                Client = saleContext.Client,
                ClientName = saleContext.ClientName,
                Reference = saleContext.Reference,
                Amount = Line.Amount
            };
            var navigationService = Ioc.Default.GetRequiredService<INavigationService>();
            var depositEditor = navigationService.NavigateOrFail<HubDepositViewModel>(request, NavigationRoutingMode.NewTab);
            // The editor opens in a new tab and may save after this line is gone, hence the
            // disposed check before the saved deposit is adopted.
            depositEditor.Saved += (sender, e) =>
            {
                if (disposed) return;
                Deposit = new DepositViewModel(e.Model);
            };
        }

        private void DepositsListProvider_DepositInvalidationRequested(object? sender, DepositInvalidationEventArgs e)
        {
            // Only this line's own deposit is cleared; lines holding other deposits ignore the
            // request.
            if (this.Deposit == e.Deposit) this.Deposit = null;
        }

        private void DepositsListProvider_DepositsListChanged(object? sender, EventArgs e)
        {
            // Takes a copy, so later changes to the context's list reach this line only through
            // this event.
            depositsList = depositsListContext.DepositsList.ToList();
            OnPropertyChanged(nameof(DepositsList));
        }

        public DepositViewModel Deposit
        {
            get => deposit;
            set
            {
                var oldDeposit = deposit;
                // Assigning the deposit already held does nothing, so the context sees no
                // duplicate select or deselect.
                if (oldDeposit != value)
                {
                    if (oldDeposit != null) depositsListContext.DepositDeselected(oldDeposit);
                    deposit = value;
                    if (value != null)
                    {
                        depositsListContext.DepositSelected(value);
                        // The line takes the whole available balance, e.g. a deposit with 250
                        // available sets the line to 250, which the user may lower.
                        Line.Amount = value.AvailableAmount;
                    }
                    // Runs also when the deposit was cleared, since validity depends on whether
                    // one is held.
                    Line.Validate();
                    OnPropertyChanged(nameof(Deposit));
                }
            }
        }
        public IEnumerable<DepositViewModel> DepositsList => depositsList;

        public void FillSaleBuilder(SaleBuilder builder)
        {
            this.RevalidateAndThrowIfInvalid();
            builder.AddPayment(SalePaymentInfo.ForDeposit(Deposit, Line.Amount));
        }

        protected override ValidationResult? GetValidationResult()
        {
            return ValidatePrice(Line.Amount);
        }

        public ValidationResult? ValidatePrice(decimal price)
        {
            // The deposit check comes first, so the balance comparison never reads a null deposit;
            // with 100 available, 120 fails the balance check, 60 passes and 0 gets the zero
            // message.
            if (Deposit == null)
                return new ValidationResult("Debes seleccionar un depósito.");
            else if (price > Deposit.AvailableAmount)
                return new ValidationResult("El monto a pagar es mayor al disponible en el depósito.");
            else if (price > 0)
                return ValidationResult.Success;
            else if (price < 0)
                return new ValidationResult("El monto a pagar no puede ser negativo.");
            else
                return new ValidationResult("El monto a pagar no puede ser cero.");
        }

        public void Dispose()
        {
            disposed = true;
            depositsListContext.DepositsListChanged -= DepositsListProvider_DepositsListChanged;
            depositsListContext.DepositInvalidationRequested -= DepositsListProvider_DepositInvalidationRequested;
            // Releases the held deposit without going through the setter, so the line's amount is
            // left alone.
            if (Deposit!=null) depositsListContext.DepositDeselected(Deposit);
        }
    }
}
