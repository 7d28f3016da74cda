/*
 * Presents a transaction and hides its description, notes and type when the current user may not
 * access it; that decision is made once in the constructor. It derives void and cancellation state
 * and tooltips from the linked transactions, and flips the sign of cancellation amounts. Movements
 * are wrapped once in MovementViewModels and split by sign. The icon uses the possibly masked
 * type, and OpenCommand navigates to the transaction details.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Controls;
using Velvelio.App.ViewModels.Details;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Entities
{
    public class TransactionViewModel : EntityViewModel<Transaction>
    {
        /// <summary>
        /// Fixed at construction, so later permission changes do not affect an existing instance.
        /// </summary>
        public bool IsHidden { get; }
        public long Id => Model.Id;
        public string DisplayId => "#" + Model.Id;
        public DateTime CreatedAt => Model.CreatedAt;
        public DateTime TransactionDate => Model.TransactionDate;
        private UserViewModel user;
        public string Description => IsHidden ? "—" : Model.Description;
        public string Notes => IsHidden ? "Oculto" : Model.Notes;
        public UserViewModel User => user ??= new UserViewModel(Model.User);
        public string Workstation => Model.Workstation.Name;
        /// <summary>
        /// Cancellations show the stored amount with the opposite sign. For example, a stored 250
        /// on a cancellation reads -250, which makes AmountIsNegative true.
        /// </summary>
        public decimal Amount => this.TransactionIsCancellation ? -Model.Amount : Model.Amount;
        public bool AmountIsNegative => Amount < 0;
        public TransactionType TransactionType => this.IsHidden ? TransactionType.Other : Model.Type;
        /// <summary>
        /// Unlike Type, the badge receives the real Model.Type plus the hidden flag, and a new
        /// badge is built on each read.
        /// </summary>
        public TransactionTypeBadgeViewModel Badge => new TransactionTypeBadgeViewModel(Model.Type, this.IsHidden);
        public bool TransactionIsVoid => Model.VoidedByTransactionId != null;
        public bool TransactionIsCancellation => Model.CancelsTransaction != null;
        public string VoidedByTransactionTooltip => TransactionIsVoid ? $"Transacción anulada por medio de la transacción #{Model.VoidedByTransactionId}," : "";
        public string CancellationTransactionTooltip => TransactionIsCancellation ? $"Transacción de anulación. Anula a la transacción #{Model.CancelsTransaction?.Id}." : "";
        public bool CanVoidTransaction => Model.CanBeVoided;
        /// <summary>
        /// VoidedByTransaction is checked first, so a transaction that is both voided and a
        /// cancellation gets the "already voided" text. The message is empty when neither applies.
        /// </summary>
        public string CannotVoidTransactionMessage => this.VoidedByTransaction != null ? "Esta transacción ya fue anulada por otra transacción, por lo que no puede volver a anularse." :
            this.CancelsTransaction != null ? "Esta transacción ya es una transacción de anulación, por lo que no puede volver a anularse." : string.Empty;
        public Transaction CancelsTransaction => Model.CancelsTransaction;
        public Transaction VoidedByTransaction => Model.VoidedByTransaction;
        private List<MovementViewModel> movementsCached;
        public TransactionViewModel(Transaction model) : base(model)
        {
            // Evaluated against the user returned by Auth.User() when the view model is created.
            this.IsHidden = !Auth.User().CanAccessTransaction(this.Model);
        }
        /// <summary>
        /// The list is built once and cached, and each movement receives this instance as its
        /// parent.
        /// </summary>
        public IEnumerable<MovementViewModel> Movements => movementsCached ??= Model.Movements.Select(m => new MovementViewModel(m, this)).ToList();
        /// <summary>
        /// Zero-amount movements count as positive, so each movement falls in exactly one of the
        /// two sequences.
        /// </summary>
        public IEnumerable<MovementViewModel> PositiveMovements => this.Movements.Where(m => m.Amount >= 0);
        public IEnumerable<MovementViewModel> NegativeMovements => this.Movements.Where(m => m.Amount < 0);
        public TransactionType Type => this.IsHidden ? TransactionType.Other : Model.Type;
        /// <summary>
        /// Sale, debt and deposit get their own icons; any other type, including the Other reported
        /// for hidden transactions, gets the exchange icon.
        /// </summary>
        public static IconChar GetSpecializedIcon(TransactionType type) => type switch
        {
            TransactionType.Sale => IconChar.ShoppingCart,
            TransactionType.Debt => IconChar.WeightHanging,
            TransactionType.Deposit => IconChar.MoneyCheckAlt,
            _ => IconChar.ExchangeAlt
        };
        public IconChar SpecializedIcon => GetSpecializedIcon(Type);

        public IRelayCommand OpenCommand => new RelayCommand(
            () => Ioc.Default.GetRequiredService<INavigationService>().Navigate<TransactionDetailsViewModel>(Model)
        );
    }
}
