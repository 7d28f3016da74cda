/*
 * Holds the state of a sale line that pays an existing debt: the chosen debt, the debts still
 * offered, and the price rules. It shares one IDebtsListContext with every other debt line. It
 * reports each selection and deselection to that context, so a debt picked on one line leaves the
 * list the others offer. It also listens to the context for list changes and invalidation
 * requests. Choosing a debt writes its unpaid amount into the line price and revalidates the line.
 * Dispose must run when the line drops these details, to unhook the events and hand the debt back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class LineDebtDetails : FullyObservableValidator, ILineDetails, IDebtSelector
    {
        public ILineOption Option { get; }
        private DebtViewModel debt;
        private IReadOnlyList<DebtViewModel> debtsList = new List<DebtViewModel>();
        private readonly IDebtsListContext debtsListContext;

        public LineDebtDetails(ILineOption option, LineViewModel line, IDebtsListContext debtsListContext)
        {
            this.Option = option;
            this.Line = line;
            this.debtsListContext = debtsListContext;
            // These handlers are subscribed before the auto-selection below, so this instance also
            // hears the list change that its own selection raises.
            this.debtsListContext.DebtsListChanged += Provider_DebtsListChanged;
            this.debtsListContext.DebtInvalidationRequested += Provider_DebtInvalidationRequested;

            SelectDebtCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<DebtViewModel>((debt) => Debt = debt);
            ClearDebtCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(
                () => Debt = null,
                () => this.debt != null && this.debtsList.Count > 0
            );

            debtsList = debtsListContext.DebtsList;
            // With exactly one candidate the debt is picked automatically, which also sets the
            // line price to that debt's unpaid amount.
            if (debtsList.Count == 1)
            {
                Debt = debtsList[0];
            }

        }

        private void Provider_DebtInvalidationRequested(object sender, DebtInvalidationEventArgs e)
        {
            // The context raises this when the chosen debt no longer fits, for example after the
            // sale's client changes; the line then fails validation until another debt is picked.
            if(Debt == e.Debt)
            {
                Debt = null;
            }
        }

        private void Provider_DebtsListChanged(object sender, EventArgs e)
        {
            // ToList takes a snapshot, so later edits to the context's cached list don't change
            // what this line exposes until the next change event.
            debtsList = debtsListContext.DebtsList.ToList();
            OnPropertyChanged(nameof(DebtsList));
            ClearDebtCommand.NotifyCanExecuteChanged();
            // A debt is auto-selected only when none is chosen yet, so an existing choice is never
            // replaced.
            if(debtsList.Count == 1 && Debt == null)
            {
                Debt = debtsList[0];
            }
        }

        public CommunityToolkit.Mvvm.Input.IRelayCommand ClearDebtCommand { get; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand<DebtViewModel> SelectDebtCommand { get; }
        public LineViewModel Line { get; }
        public IEnumerable<DebtViewModel> DebtsList => debtsList;
        public DebtViewModel Debt
        {
            get => debt;
            set
            {
                var old = debt;
                if(old != value)
                {
                    // The old debt goes back to the shared pool before the new one is claimed.
                    if(old != null)
                        debtsListContext.DebtDeselected(old);
                    debt = value;
                    if (value != null)
                    {
                        debtsListContext.DebtSelected(value);
                        // The price is overwritten only when a debt is selected; clearing keeps
                        // the last price, which then fails validation because no debt is set.
                        Line.Price = value.UnpaidAmount;
                    }
                    Line.Validate();
                    OnPropertyChanged(nameof(Debt));
                    ClearDebtCommand.NotifyCanExecuteChanged();
                }

            }
        }

        public void FillSaleBuilder(SaleBuilder builder)
        {
            RevalidateAndThrowIfInvalid();
            builder.AddSaleLine(SaleLineInfo.ForDebtPayment(Debt, this.Line.Price));
        }

        protected override ValidationResult? GetValidationResult()
        {
            return ValidatePrice(this.Line.Price);
        }

        public ValidationResult? ValidatePrice(decimal price)
        {
            if (Debt == null)
                return new ValidationResult("Debes seleccionar una deuda.");
            // The checks run in this order. With no debt the first message wins. With an unpaid
            // amount of 500, a price of 600 gives the overpay message, 0 gives the zero message,
            // -50 the negative message, and 200 succeeds.
            if(price > Debt.UnpaidAmount)
                return new ValidationResult("No se puede pagar más de lo que debe.");
            if(price == 0m)
                return new ValidationResult("El monto a pagar no puede ser cero.");
            if(price < 0m)
                return new ValidationResult("El monto a pagar no puede ser negativo.");
            return ValidationResult.Success;
        }

        public void Dispose()
        {
            debtsListContext.DebtsListChanged -= Provider_DebtsListChanged;
            debtsListContext.DebtInvalidationRequested -= Provider_DebtInvalidationRequested;
            // A chosen debt is handed back to the pool so other lines can offer it again.
            if (Debt != null)
            {
                debtsListContext.DebtDeselected(Debt);
            }
        }
    }
}
