/*
 * Confirmation step of the closing wizard. Its amounts are read live from the parent tab's Step A
 * and Step B, so they always show their current values. Only its own Notes field is validated
 * here. The tab's Save reads Notes from this step once the step collection finishes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Collections;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.CashReport.Closure
{
    public class StepCViewModel : ObservableValidator, IStep
    {
        private readonly CashCloseTabViewModel parent;
        private string notes = string.Empty;
        public string Title => "Confirmar cierre";
        public decimal RegisteredAmount => parent.TotalCashAmount;
        public decimal NextOpeningAmount => parent.StepB.OpeningAmount;
        public decimal CurrentAmount => parent.StepA.CurrentAmount;
        /// <summary>
        /// Equals CurrentAmount minus RegisteredAmount once Step A is consistent, e.g. 530 counted
        /// against 500 registered shows 30.
        /// </summary>
        public decimal DifferenceAmount => parent.StepA.DifferenceAmount;
        /// <summary>
        /// Shown negative because extracted cash leaves the register.
        /// </summary>
        public decimal ExtractionsAmount => -parent.StepB.ExtractionAmount;

        /// <summary>
        /// Notes above 255 characters fail validation and block the closing.
        /// </summary>
        [MaxLength(255, ErrorMessage = "La longitud máxima es de 255 caracteres")]
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        /// <summary>
        /// Starts empty, so the view has a list to bind to before the step is first shown. The
        /// setter raises no change notification.
        /// </summary>
        public IEnumerable<BankDepositSummary> BankDepositList { get; protected set; } = new List<BankDepositSummary>();

        public StepCViewModel(CashCloseTabViewModel parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Returns false while Notes exceeds 255 characters. ValidateAllProperties also records the
        /// error for the view.
        /// </summary>
        public bool Validate()
        {
            ValidateAllProperties();
            return !HasErrors;
        }

        public void OnStepShown()
        {
            var stepB = parent.StepB;

            // Built when the step is shown, so it reflects Step B at that moment; the query is
            // lazy and reads current deposit amounts when enumerated.
            BankDepositList = stepB.ExtractionAmount <= 0
                ? new List<BankDepositSummary>()
                : stepB.DepositsList
                    .Where(x => x.Amount > 0)
                    .Select(vm => new BankDepositSummary(vm.Account, -vm.Amount,
                        $"Monto en efectivo a retirar de {parent.CashRegister.Name} y depositar en {vm.Account.Name}."));
        }

        /// <summary>
        /// Plain data holder with no change notification. OnStepShown stores Amount already
        /// negated.
        /// </summary>
        public class BankDepositSummary
        {
            public AccountViewModel Account { get; set; }
            public decimal Amount { get; set; }
            public string Description { get; set; }
            
            public BankDepositSummary(AccountViewModel account, decimal amount, string description)
            {
                Account = account;
                Amount = amount;
                Description = description;
            }
        }
    }
}
