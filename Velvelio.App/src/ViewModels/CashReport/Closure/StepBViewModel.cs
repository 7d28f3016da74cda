/*
 * Second closing step, splitting the count from StepA into an amount left for the next opening and
 * an amount extracted, then spreading the extraction over deposits to bank accounts. Each of the
 * OpeningAmount and ExtractionAmount setters recomputes the other so the two add up to the count,
 * and each edit or deposit change revalidates the step. Until the step is first shown it follows
 * StepA's count to choose a default split. BankDepositViewModel rows track how much of the
 * extraction is still unassigned and let the user fill it with one command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Collections;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.CashReport.Closure
{
    public class StepBViewModel : ObservableValidator, IStep
    {
        private readonly CashCloseTabViewModel parent;
        private string errorMessage = string.Empty;
        private decimal openingAmount;
        private decimal extractionAmount;
        /// <summary>
        /// Starts empty and is replaced by Initialize; while it stays empty, StepA changes leave
        /// the whole count as the opening amount.
        /// </summary>
        private List<BankDepositViewModel>? depositsList = new();

        public string Title => "Alivio de caja";
        public decimal CurrentAmount => parent.StepA.CurrentAmount;
        public string ErrorMessage
        {
            get => errorMessage;
            private set => SetProperty(ref errorMessage, value);
        }
        public IEnumerable<BankDepositViewModel>? DepositsList => depositsList;

        public StepBViewModel(CashCloseTabViewModel parent)
        {
            this.parent = parent;
            openingAmount = CurrentAmount;
            extractionAmount = 0;

            this.parent.StepA.PropertyChanged += StepA_PropertyChanged;
        }

        private void StepA_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StepAViewModel.CurrentAmount))
            {
                // With deposit accounts, the default keeps at most the starting cash for the next
                // opening and extracts the rest: a count of 1200 with 300 starting cash gives 300
                // to open and 900 to extract. These fields are set without change notifications.
                if (depositsList!.Count > 0)
                {
                    openingAmount = Math.Min(CurrentAmount, parent.StartingCashAmount);
                    extractionAmount = CurrentAmount - openingAmount;
                }
                else
                {
                    openingAmount = CurrentAmount;
                    extractionAmount = 0;
                }
            }
        }

        [CustomValidation(typeof(StepBViewModel), nameof(ValidateAmount))]
        [Display(Name = "Importe de apertura")]
        public decimal OpeningAmount
        {
            get => openingAmount;
            set
            {
                // Negative values are ignored; with a count of 1200, an opening of 300 leaves 900
                // to extract.
                if (value >= 0 && SetProperty(ref openingAmount, value, true))
                {
                    extractionAmount = CurrentAmount - value;
                    OnPropertyChanged(nameof(ExtractionAmount));
                    OnPropertyChanged(nameof(ExtractionHelpText));
                    OnPropertyChanged(nameof(IsExtractingCash));
                    
                    UpdateBankDepositsList();
                }
            }
        }
        
        [CustomValidation(typeof(StepBViewModel), nameof(ValidateAmount))]
        [Display(Name = "Importe a extraer")]
        public decimal ExtractionAmount
        {
            get => extractionAmount;
            set
            {
                // Mirror of OpeningAmount: extracting 900 from a count of 1200 leaves 300 to open,
                // and only this setter also announces DepositsTotalIsValid.
                if (value >= 0 && SetProperty(ref extractionAmount, value, true))
                {
                    openingAmount = CurrentAmount - value;
                    OnPropertyChanged(nameof(OpeningAmount));
                    OnPropertyChanged(nameof(ExtractionHelpText));
                    OnPropertyChanged(nameof(IsExtractingCash));
                    OnPropertyChanged(nameof(DepositsTotalIsValid));
                    UpdateBankDepositsList();
                }
            }
        }

        private void UpdateBankDepositsList()
        {
            // With exactly one deposit account, the whole extraction is assigned to it; with
            // several, the split is left to the user. Validation runs in every case so
            // ErrorMessage stays current.
            if (ExtractionAmount > 0 && depositsList!.Count == 1)
            {
                depositsList[0].Amount = ExtractionAmount;
            }
            
            Validate();
        }
        
        public bool DepositsTotalIsValid => DepositsTotal == ExtractionAmount;

        /// <summary>
        /// Zero means nothing leaves the register; an extraction above the count gets a warning
        /// instead of the split summary.
        /// </summary>
        public string ExtractionHelpText =>
            ExtractionAmount switch
            {
                0 => $"No retirará dinero de la caja. El total del dinero presente en la caja ({OpeningAmount:C}) quedará disponible para el siguiente cajero.",
                { } v when v > CurrentAmount => "No se puede extraer más dinero del que hay disponible actualmente en la caja",
                _ => $"Deberá retirar de la caja {ExtractionAmount:C}. Quedarán {OpeningAmount:C} disponibles para el siguiente cajero."
            };

        public bool IsExtractingCash => ExtractionAmount > 0;

        public void Initialize(IEnumerable<Account> bankAccounts)
        {
            // Only accounts whose permission level is at or below WriteOnly in the enum's order
            // get a deposit row, and each row's Amount changes are watched to refresh the total
            // and revalidate.
            depositsList = bankAccounts
                .Select(m => new AccountViewModel(m))
                .Where(m => m.PermissionLevel <= AccountPermissionLevel.WriteOnly)
                .Select(m => new BankDepositViewModel(this, m))
                .ToList();

            foreach (var deposit in depositsList)
            {
                deposit.PropertyChanged += Deposit_PropertyChanged;
            }
        }
        
        public decimal DepositsTotal => DepositsList.Sum(vm => vm.Amount);

        private void Deposit_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BankDepositViewModel.Amount))
            {
                OnPropertyChanged(nameof(DepositsTotal));
                OnPropertyChanged(nameof(DepositsTotalIsValid));
                Validate();
            }
        }

        public CashRegister CashRegister => parent.CashRegister;

        protected ValidationResult ValidateDepositsList()
        {
            var result = ValidationResult.Success;
            
            // An extraction larger than the count returns at once; after that each later check
            // overwrites result, so when several fail the last one is reported, in the order:
            // deposit total mismatch, broken opening plus extraction identity, then the first
            // error of the last failing deposit row.
            if (ExtractionAmount > CurrentAmount)
            {
                return new ValidationResult("El importe a extraer es mayor que el importe actual en la caja");
            }
            
            // No deposits are required when nothing is extracted; extracting 900 with deposits
            // totalling 800 fails.
            if (ExtractionAmount != 0 && ExtractionAmount != DepositsTotal)
            {
                result = new ValidationResult(
                    "El total a depositar debe coincidir con el monto a extraer de la caja.");
            }

            if (ExtractionAmount + OpeningAmount != CurrentAmount)
            {
                result = new ValidationResult(
                    "El importe a extraer más el importe de apertura debe ser igual al importe actual en la caja");
            }

            if (ExtractionAmount > 0)
            {
                foreach (var bankDeposit in DepositsList)
                {
                    if (!bankDeposit.Validate())
                    {
                        result = bankDeposit.GetErrors().First();
                    }
                }
            }
            
            return result;
        }

        public bool Validate()
        {
            ValidateAllProperties();

            var depositValidation = ValidateDepositsList();
            // ValidationResult.Success is null, so a passing check clears ErrorMessage and the
            // return value tests for null.
            ErrorMessage = depositValidation?.ErrorMessage ?? string.Empty;
            
            return !HasErrors && depositValidation == ValidationResult.Success;
        }

        /// <summary>
        /// Shared by OpeningAmount and ExtractionAmount, each of which must lie between zero and
        /// StepA's count.
        /// </summary>
        public static ValidationResult? ValidateAmount(decimal openingAmount, ValidationContext context)
        {
            if (openingAmount < 0)
            {
                return new ValidationResult($"El {context.DisplayName} debe ser positivo");
            }

            var instance = (StepBViewModel)context.ObjectInstance;
            
            if (openingAmount > instance.parent.StepA.CurrentAmount)
            {
                return new ValidationResult($"El {context.DisplayName} no puede ser mayor al importe actual en la caja");
            }

            return ValidationResult.Success;
        }
        
        public void OnStepShown()
        {
            // After the initial loading of the step to set default values, we don't need to listen for changes anymore.
            parent.StepA.PropertyChanged -= StepA_PropertyChanged;
        }

        /// <summary>
        /// One deposit row per eligible bank account; it listens to the step's notifications so its
        /// missing-amount hint and command follow the extraction and the deposits total.
        /// </summary>
        public class BankDepositViewModel : ObservableValidator
        {
            private readonly StepBViewModel parent;

            private decimal amount;
            
            public IRelayCommand AddMissingAmountCommand { get; }

            public decimal MissingAmount
            {
                get
                {
                    // The unassigned part of the extraction, clamped so applying it never takes
                    // this row below zero: with an extraction of 900, a total of 1000 and this row
                    // at 60, -100 becomes -60 and the command sets the row to 0.
                    var missingAmount = parent.ExtractionAmount - parent.DepositsTotal;
                    
                    if (missingAmount < 0 && missingAmount < -Amount)
                    {
                        missingAmount = -Amount;
                    }

                    return missingAmount;
                }
            }

            public bool MissingAmountIsPositive => MissingAmount > 0;

            public AccountViewModel Account { get; }
            
            public BankDepositViewModel(StepBViewModel parent, Account account)
            {
                this.parent = parent;
                
                Account = new AccountViewModel(account);
                // The command is enabled only while something remains to be added or removed.
                AddMissingAmountCommand = new RelayCommand(AddMissingAmount, () => MissingAmount != 0);

                this.parent.PropertyChanged += Parent_PropertyChanged;
            }

            private void Parent_PropertyChanged(object? sender, PropertyChangedEventArgs e)
            {
                // nameof here yields the outer step's property names, matching the notifications
                // that StepB raises.
                if (e.PropertyName is nameof(ExtractionAmount) or nameof(DepositsTotal))
                {
                    OnMissingAmountChanged();
                }
            }

            private void AddMissingAmount()
            {
                Amount += MissingAmount;
            }
            
            [CustomValidation(typeof(BankDepositViewModel), nameof(AmountValidation))]
            [Display(Name = "Monto")]
            public decimal Amount
            {
                get => amount;
                set
                {
                    if (SetProperty(ref amount, value, true))
                    {
                        OnMissingAmountChanged();
                    }
                }
            }

            private void OnMissingAmountChanged()
            {
                OnPropertyChanged(nameof(MissingAmount));
                OnPropertyChanged(nameof(MissingAmountIsPositive));
                AddMissingAmountCommand.NotifyCanExecuteChanged();
            }

            public static ValidationResult? AmountValidation(object? value, ValidationContext context)
            {
                // A value that is not a decimal, or is negative, fails, with the display name
                // lower-cased in the message.
                if (value is decimal amount)
                {
                    if (amount >= 0)
                    {
                        return ValidationResult.Success;
                    }
                }

                return new ValidationResult($"El {context.DisplayName.ToLower()} debe ser positivo");
            }

            public bool Validate()
            {
                ValidateAllProperties();
                return !HasErrors;
            }
        }
    }
}
