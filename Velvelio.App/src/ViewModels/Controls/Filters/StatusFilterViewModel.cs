/*
 * Filters transactions by void status, either as SQL conditions on a query or as an in-memory
 * Match. A transaction counts as voided when its VoidedByTransactionId is set, and as a
 * cancellation when a self-join finds another transaction voided by it.
 */
using Velvelio.App.Models;
using SqlKata;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Controls.Filters {
    public class StatusFilterViewModel : PopupFilterViewModel<StatusFilterViewModel.Option> {

        public StatusFilterViewModel() : base(FontAwesome.Sharp.IconChar.DotCircle, "Estado") { }

        public void Initialize() {
            Items = new[] {
                new PopupFilterItemViewModel<Option>(Option.ShowAll, FontAwesome.Sharp.IconChar.List, "Mostrar todas"),
                new PopupFilterItemViewModel<Option>(Option.OnlyVoided, FontAwesome.Sharp.IconChar.Ban, "Mostrar anuladas"),
                new PopupFilterItemViewModel<Option>(Option.OnlyCancellation, FontAwesome.Sharp.IconChar.Ban, "Mostrar de anulación"),
            };
        }

        /// <summary>
        /// With requiresJoin, left-joins the transactions voided by each row under the alias
        /// VoidTransactions and exposes that id as CancellationTransactionId; callers that already
        /// joined pass false. No selection keeps only rows that neither cancel nor are voided;
        /// ShowAll has no case and adds no condition, so every row passes.
        /// </summary>
        public void AddScope(Query query, bool requiresJoin = true) {
            if(requiresJoin) {
                query
                    .LeftJoin("Transactions as VoidTransactions", "Transactions.Id", "VoidTransactions.VoidedByTransactionId")
                    .Select("VoidTransactions.Id as CancellationTransactionId");
            }

            if(SelectedItem is null) {
                query
                .WhereNull("VoidTransactions.Id")
                .WhereNull("Transactions.VoidedByTransactionId");
                return;
            }

            switch(SelectedItem.Value) {
                // Cancellation rows voided another transaction but are not voided themselves; the
                // OnlyVoided case below is the mirror of this.
                case Option.OnlyCancellation:
                    query
                    .WhereNotNull("VoidTransactions.Id")
                    .WhereNull("Transactions.VoidedByTransactionId");
                    break;

                case Option.OnlyVoided:
                    query
                    .WhereNull("VoidTransactions.Id")
                    .WhereNotNull("Transactions.VoidedByTransactionId");
                    break;
            }
        }

        /// <summary>
        /// Applies the same conditions as the Query overload, to a model query.
        /// </summary>
        public void AddScope<TModel>(ModelQuery<TModel> query, bool requiresJoin = true) where TModel : IModel {
            if(requiresJoin) {
                query
                    .LeftJoin("Transactions as VoidTransactions", "Transactions.Id", "VoidTransactions.VoidedByTransactionId")
                    .Select("VoidTransactions.Id as CancellationTransactionId");
            }

            if(SelectedItem is null) {
                query
                .WhereNull("VoidTransactions.Id")
                .WhereNull("Transactions.VoidedByTransactionId");
                return;
            }

            switch(SelectedItem.Value) {
                case Option.OnlyCancellation:
                    query
                    .WhereNotNull("VoidTransactions.Id")
                    .WhereNull("Transactions.VoidedByTransactionId");
                    break;

                case Option.OnlyVoided:
                    query
                    .WhereNull("VoidTransactions.Id")
                    .WhereNotNull("Transactions.VoidedByTransactionId");
                    break;
            }
        }

        /// <summary>
        /// With no selection the null value falls to the default arm and returns true;
        /// OnlyCancellation relies on the CancelsTransaction relation rather than a join.
        /// </summary>
        public bool Match(Transaction transaction) {
            return SelectedItem?.Value switch {
                Option.ShowAll => true,
                Option.OnlyVoided => transaction.VoidedByTransactionId.HasValue,
                Option.OnlyCancellation => transaction.CancelsTransaction != null,
                _ => true,
            };
        }

        public enum Option {
            ShowAll,
            OnlyVoided,
            OnlyCancellation
        }
    }
}
