/*
 * Filters transactions by type, offering the known type badges sorted by label and adding an
 * equality condition on Transactions.Type to SQL queries or applying it in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvelio.App.Models;
using SqlKata;
using Velvelio.Database.Eloquent;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Controls.Filters {
    public class TransactionTypeFilterViewModel : PopupFilterViewModel<TransactionTypeBadgeViewModel> {
   
        public TransactionTypeFilterViewModel() : base(FontAwesome.Sharp.IconChar.ExchangeAlt, "Tipo") { }

        /// <summary>
        /// The optional predicate narrows which types are offered; without it every badge is kept.
        /// </summary>
        public void Initialize(Predicate<TransactionType> filter = null) {
            filter ??= t => true;
            Items = 
                TransactionTypeBadgeViewModel.GetAllBadges()
                .Where(b => filter(b.Type))
                .OrderBy(m => m.Label)
                .Select(m => new PopupFilterItemViewModel<TransactionTypeBadgeViewModel>(m, FontAwesome.Sharp.IconChar.ExchangeAlt, m.Label))
                .ToList();
        }

        public void AddScope(Query query) {
            if(SelectedItem != null) { query.Where("Transactions.Type", SelectedItem.Value.Type); }
        }

        public void AddScope<TModel>(ModelQuery<TModel> query) where TModel : IModel {
                if(SelectedItem != null) { query.Where("Transactions.Type", SelectedItem.Value.Type); }
        }

        /// <summary>
        /// When a type is selected, also drops any transaction with a movement in an account hidden
        /// at the Default permission level; with nothing selected, no condition at all is added.
        /// </summary>
        public void AddScopeWithoutHiddenTransactions<TModel>(ModelQuery<TModel> query) where TModel : IModel {
            if(SelectedItem != null) {
                query
                .Where("Transactions.Type", SelectedItem.Value.Type)
                .WhereNotExists(q => q
                    .Select("*")
                    .From("Movements")
                    .WhereColumns("Movements.TransactionId", "=", "Transactions.Id")
                    .WhereIn("AccountId", Account.GetHiddenAccounts(AccountPermissionLevel.Default).Select(a => a.Id))
                );
            }
        }

        /// <summary>
        /// The Where is deferred, so SelectedItem is read when the result is enumerated, not when
        /// this is called.
        /// </summary>
        public IEnumerable<Transaction> FilterTransactions(IEnumerable<Transaction> transactions) {
            if(SelectedItem != null) {
                return transactions.Where(m => m.Type == SelectedItem.Value.Type);
            }
            return transactions;
        }

        public bool Match(Transaction transaction) {
            return SelectedItem is null || transaction.Type == SelectedItem.Value.Type;
        }
    }
}
