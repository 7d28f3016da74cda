/*
 * Filters transactions by the operator who recorded them, listing every user with the signed-in
 * one marked "(Yo)", and matching on Transactions.UserId in queries or on UserId in memory.
 */
using System.Linq;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using SqlKata;
using FontAwesome.Sharp;
using Velvelio.App.Services;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Controls.Filters {
    public class UserFilterViewModel : PopupFilterViewModel<UserViewModel> {

        public UserFilterViewModel() : base(IconChar.User, "Operador") { }

        /// <summary>
        /// Items are built once per call, so users added later appear only after Initialize runs
        /// again.
        /// </summary>
        public void Initialize() {
            Items = User.All()
                .Select(x => new UserViewModel(x))
                .Select(m => new PopupFilterItemViewModel<UserViewModel>(m, IconChar.User, m.Model.Id == Auth.UserId() ? $"{m.Name} (Yo)" : m.Name))
                .ToList();
        }

        public void AddScope(Query query) {
            if(SelectedItem != null) { query.Where("Transactions.UserId", SelectedItem.Value.Model.Id); }
        }

        public void AddScope<TModel>(ModelQuery<TModel> query) where TModel : IModel {
            if(SelectedItem != null) { query.Where("Transactions.UserId", SelectedItem.Value.Model.Id); }
        }

        /// <summary>
        /// No selection matches every transaction; otherwise the ids must be equal.
        /// </summary>
        public bool Match(Transaction transaction) {
            return SelectedItem is null || transaction.UserId == SelectedItem.Value.Model.Id;
        }
    }
}
