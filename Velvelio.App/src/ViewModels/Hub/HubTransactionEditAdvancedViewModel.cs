/*
 * Edits a transaction as a free list of movements, each an account and a signed amount. It starts
 * with two rows. While there are exactly two, changing one amount sets the other to its negation.
 * Credit and debit totals are re-raised on every amount change and every row added or removed.
 * ValidateList requires valid rows, at least two of them, equal credit and debit sizes and no
 * repeated account. CreateTransaction builds an Other-type transaction from the rows only after
 * validation passes, and InitializeFromTransaction loads rows and notes from an existing
 * transaction.
 */
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Velvelio.App.ViewModels.Hub
{
    public class HubTransactionEditAdvancedViewModel : BaseFormListViewModel<MovementFormViewModel>, ITransactionEditMode
    {
        [Display(Name = "Notas")]
        [MaxLength(255, ErrorMessage = "La longitud máxima permitida es de 255 caracteres")]
        public string Notes
        {
            get => notes;
            set => SetProperty(ref notes, value, true);
        }

        public override string ModelSingular => "Movimientos";
        public override string Title => "Movimientos";

        /// <summary>
        /// These totals are sums over the rows, each row counted by its IsCredit or IsDebit flag.
        /// </summary>
        public decimal TotalCredit => ModelsList.Sum(m => m.IsCredit ? m.Amount : decimal.Zero);
        public decimal TotalDebit => ModelsList.Sum(m => m.IsDebit ? m.Amount : decimal.Zero);

        public IEnumerable<AccountViewModel> AccountsList {
            get => accountsList;
            // Keeps only accounts whose permission level is below Locked.
            protected set => SetProperty(ref accountsList, value.Where(a => a.PermissionLevel < AccountPermissionLevel.Locked));
        }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Fecha")]
        public DateTime SelectedDate
        {
            get => selectedDate;
            set => SetProperty(ref selectedDate, value, true);
        }

        private string notes = string.Empty;
        private DateTime selectedDate = DateTime.Now;
        public IEnumerable<AccountViewModel> accountsList = Enumerable.Empty<AccountViewModel>();

        /// <summary>
        /// Two rows are the minimum ValidateList accepts, so a simple balanced entry can be typed
        /// at once.
        /// </summary>
        public HubTransactionEditAdvancedViewModel()
        {
            ModelsList.Add(new MovementFormViewModel());
            ModelsList.Add(new MovementFormViewModel());
        }

        public Transaction? CreateTransaction()
        {
            if (!Validate())
            {
                return null;
            }

            var builder = new TransactionBuilder(null)
            {
                Type = TransactionType.Other,
                Notes = StringUtils.TrimToNull(Notes),
                TransactionDate = SelectedDate,
            };

            // Each row becomes one movement, in list order.
            foreach (var item in ModelsList)
            {
                builder.AddMovement(item.Account.Model, item.Amount);
            }

            return builder.Create();
        }

        public void InitializeFromTransaction(Transaction transaction)
        {
            // Clears the rows first, so the list holds exactly the transaction's movements.
            ModelsList.Clear();
            Notes = transaction.Notes ?? string.Empty;

            foreach(var m in transaction.Movements)
            {
                ModelsList.Add(new MovementFormViewModel()
                {
                    Amount = m.Amount,
                    Account = new AccountViewModel(m.Account),
                });
            }
        }

        public bool IsInAutoMode { get; protected set; } = false;

        protected override void OnModelPropertyChangedCallback(object? sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChangedCallback(sender, e);
            if (sender is MovementFormViewModel mvm && e.PropertyName == nameof(mvm.Amount))
            {
                // Setting the other row's Amount raises this callback again for that row.
                // IsInAutoMode stops it mirroring back. Example: typing 500 in row 0 sets row 1 to
                // -500.
                if (!IsInAutoMode && ModelsList.Count == 2)
                {
                    IsInAutoMode = true;
                    var index = ModelsList[0] == mvm ? 1 : 0;
                    ModelsList[index].Amount = -mvm.Amount;
                    IsInAutoMode = false;
                }
                OnPropertyChanged(nameof(TotalCredit));
                OnPropertyChanged(nameof(TotalDebit));
                // Validates after every amount change so the balance message updates as the user
                // types.
                Validate();
            }
        }

        protected override void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(sender, e);
            OnPropertyChanged(nameof(TotalCredit));
            OnPropertyChanged(nameof(TotalDebit));
        }

        public void SetAccountsList(IEnumerable<AccountViewModel> accounts)
        {
            AccountsList = accounts;
        }

        protected override ValidationResult? ValidateList(IList<MovementFormViewModel> list)
        {
            var result = ValidationResult.Success;
            // Validates every row without stopping at the first failure, so each row shows its
            // errors. The kept result is the first error of the last failing row, and row errors
            // are returned before any list-level rule.
            foreach(var item in ModelsList)
            {
                if (!item.Validate())
                {
                    result = item.GetErrors().FirstOrDefault();
                }
            }
            if (result != ValidationResult.Success)
            {
                return result;
            }

            if (list.Count < 2)
            {
                return new ValidationResult("Debe haber al menos dos movimientos en la transacción");
            }
            // Uses absolute values, so debits and credits are compared by size whatever their
            // sign. Example: credits 300 against debits -200 report 100 missing from the debits
            // column.
            var totalCredits = Math.Abs(TotalCredit);
            var totalDebits = Math.Abs(TotalDebit);
            if (totalCredits - totalDebits != decimal.Zero)
            {
                var difference = totalCredits - totalDebits;
                var textDifference = (difference > decimal.Zero)
                    ? $"Faltan {difference:C} en la columna del debe (débitos)"
                    : $"Faltan {-difference:C} en la columna del haber (créditos)"; ;
                return new ValidationResult($"El total de los créditos debe ser igual al total de los débitos. {textDifference}");
            }
            // Groups by account Id. Example: rows A, B, A give the singular message naming A. Two
            // different repeated accounts give the plural message with their names joined by ", ".
            var accountsRepeated = ModelsList.GroupBy(x => x.Account.Model.Id)
                .Where(g => g.Count() > 1);
            var accountRepeatedCount = accountsRepeated.Count();
            if(accountRepeatedCount > 0)
            {
                var accountRepeatedTest = string.Join(", ", accountsRepeated.Select(g => g.First().Account.Name));

                if (accountRepeatedCount > 1)
                {
                    return new ValidationResult($"Las cuentas {accountRepeatedTest} estan repetidas. Solo puede aparecer una sola vez cada cuenta por transacción.");
                }
                else
                {
                    return new ValidationResult($"La cuenta {accountRepeatedTest} esta repetida. Solo puede aparecer una sola vez cada cuenta por transacción.");
                }
            }
            // Reached only when every check passed, so this is Success.
            return result;
        }
    }
}
