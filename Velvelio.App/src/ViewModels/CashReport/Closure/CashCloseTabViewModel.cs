/*
 * Drives the cash-register closing tab by building a step sequence of cash count (StepA), an
 * optional cash relief with bank deposits (StepB) and a final step whose Notes go into the closure
 * (StepC), then turning their values into a CashClosure when the sequence finishes. Totals, the
 * register, the period and the previous closure are read on demand from the parent
 * CashRegisterDetailsViewModel, whose CurrentTab is replaced after saving. The steps are built in
 * the constructor, but the step list, the bank-account lookup and the cash account are set up only
 * the first time the tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Builders;
using Velvelio.App.Collections;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.CashReport.Closure
{
    public class CashCloseTabViewModel : ObservableValidator, ICashRegisterTab
    {
        private Account? cashAccount;
        private bool isInitialized;
        private readonly CashRegisterDetailsViewModel parent;
        public string Title => $"Cerrar {Period.CashRegister.Name}";
        public string CashAccountHeader => cashAccount?.Name ?? "Efectivo";
        /// <summary>
        /// Takes the parent's first period and asserts it is non-null, so the parent must hold at
        /// least one period before Title, SaveButtonText or Save read it.
        /// </summary>
        private CashRegisterPeriod Period => parent.Periods.FirstOrDefault()!;
        public StepAViewModel StepA { get; protected set; }
        public StepBViewModel StepB { get; protected set; }
        public StepCViewModel StepC { get; protected set; }
        /// <summary>
        /// When the period has no starting date, the register's creation date is shown as the
        /// start.
        /// </summary>
        public string Subtitle => $"Desde el {parent.Period.StartingDate ?? parent.CashRegister.CreatedAt}, hasta el {parent.Period.EndingDate}";
        public string SaveButtonText => $"Cerrar {Period.CashRegister.Name}";
        public decimal TotalCashAmount => parent.TotalCashAmount;
        public decimal StartingCashAmount => parent.StartingCashAmount;
        public CashRegister CashRegister => parent.CashRegister;
        
        public StepCollection StepsList { get; private set; } = new();
        
        public CashCloseTabViewModel(CashRegisterDetailsViewModel parent)
        {
            this.parent = parent;

            // StepA must be assigned before StepB is constructed, because StepB's constructor
            // reads and subscribes to parent.StepA.
            StepA = new StepAViewModel(this);
            StepB = new StepBViewModel(this);
            StepC = new StepCViewModel(this);
        }

        public void Refresh()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Subtitle));
            OnPropertyChanged(nameof(SaveButtonText));
            // After raising the text notifications, the step list is asked to revalidate starting
            // from its first step.
            StepsList.ValidateFromFirstStep();
        }

        private void Save()
        {
            // The closure takes the parent's total cash amount as its ending amount, StepB's
            // opening amount for the next opening and StepA's difference; bank deposits are empty
            // when nothing is extracted, otherwise only deposits with a positive amount are kept,
            // so deposits of 900 and 0 give a single BankDepositInfo of 900.
            var builder = new CashClosureBuilder(BatchedMessenger.Default)
            {
                CashRegister = parent.CashRegister,
                PreviousCashClosure = parent.PreviousCashClosure,
                Period = Period,
                ExpectedMovementsIds = parent.IncludedMovementsIds,
                Notes = StepC.Notes,
                StartingCashAmount = parent.StartingCashAmount,
                EndingCashAmount = parent.TotalCashAmount,
                NextOpeningCashAmount = StepB.OpeningAmount,
                DifferenceAmount = StepA.DifferenceAmount,
                BankDeposits = StepB.ExtractionAmount <= 0
                    ? new List<CashClosureBuilder.BankDepositInfo>()
                    : StepB.DepositsList
                        .Where(x => x.Amount > 0)
                        .Select(m => new CashClosureBuilder.BankDepositInfo(
                            m.Account.Model,
                            m.Amount
                        ))
                        .ToList()
            };

            var cashClosure = builder.Create();
            
            // Send pending messages in order to force an update.
            BatchedMessenger.Default.FlushMessages();
            
            // Move to the success step.
            parent.CurrentTab = new CashCloseSuccessTabViewModel(cashClosure);

            // Log
            if (Constants.Environment == "production")
            {
                // Only the production environment reports the closing to Rollbar.
                Rollbar.RollbarLocator.RollbarInstance.Info("Cash register closed");
            }
        }

        void ICashRegisterTab.OnTabSelected()
        {
            // Setup runs once per instance; later selections keep the existing steps and the
            // values already entered.
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;

            // StepB joins the sequence only when the database holds at least one bank account,
            // giving A, B, C or just A, C.
            var bankAccounts = Model<Account>.Where(nameof(Account.Type), AccountType.BankAccount).Get();
            var steps = new StepCollection { StepA };

            if (bankAccounts.Any())
            {
                StepB.Initialize(bankAccounts);
                steps.Add(StepB);
            }

            steps.Add(StepC);

            // Finishing the last step triggers Save, which is the only path that creates the
            // closure here.
            steps.Finished += (_, _) => Save();

            StepsList = steps;
            // Until this runs, or if the register has no cash account, CashAccountHeader falls
            // back to "Efectivo".
            cashAccount = Period.CashRegister.CashAccount;
            
            // Init
            StepsList.CurrentStep.OnStepShown();
        }

        void ICashRegisterTab.OnTabDeselected() {}
    }
}
