/*
 * Filters transactions by workstation: Initialize lists every workstation by name, and the
 * AddScope overloads and Match compare Transactions.WorkstationId with the selected one, adding
 * nothing when none is chosen.
 */
using System.Linq;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using SqlKata;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Controls.Filters {
    public class WorkstationFilterViewModel : PopupFilterViewModel<WorkstationViewModel> {
        public WorkstationFilterViewModel() : base(IconChar.Desktop, "Puesto") { }

        /// <summary>
        /// The list is a snapshot taken on each call, so workstations created later appear only
        /// after another Initialize.
        /// </summary>
        public void Initialize() {
            Items = Workstation.All()
                .Select(x => new WorkstationViewModel(x))
                .Select(m => new PopupFilterItemViewModel<WorkstationViewModel>(m, IconChar.Desktop, m.Name))
                .ToList();
        }

        public void AddScope(Query query) {
            if(SelectedItem != null) { query.Where("Transactions.WorkstationId", SelectedItem.Value.Model.Id); }
        }

        public void AddScope<TModel>(ModelQuery<TModel> query) where TModel : IModel {
            if(SelectedItem != null) { query.Where("Transactions.WorkstationId", SelectedItem.Value.Model.Id); }
        }

        public bool Match(Transaction transaction) {
            return SelectedItem is null || transaction.WorkstationId == SelectedItem.Value.Model.Id;
        }
    }
}
