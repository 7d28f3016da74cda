/*
 * Holds the general fields of a sale: reference, new-vehicle flag, operation kind and competence.
 * Both dropdown lists are queried again on activation and on matching change messages, each with a
 * blank first entry, and a default is then picked. After the activation reload, the last used
 * choices from the user preferences replace those defaults. FillFromSale and FillSaleBuilder copy
 * these values in from a sale and out to a builder.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;
using Velvelio.App.Messages;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.Builders;

namespace Velvelio.App.ViewModels.NewSale {
    public class GeneralInfoViewModel : ObservableRecipient,
        IRecipient<EntityChangedMessage<Competence>>,
        IRecipient<EntityChangedMessage<OperationKind>>
    {

        private string reference = "";
        private IReadOnlyList<OperationKindViewModel> operationKindsList = new List<OperationKindViewModel>();
        private IReadOnlyList<CompetenceViewModel> competencesList = new List<CompetenceViewModel>();
        private bool isNewVehicle;
        private OperationKindViewModel? operationKind;
        private CompetenceViewModel? competence;


        public GeneralInfoViewModel() {
            ToggleIsNewVehicleCommand = new RelayCommand(
                () => IsNewVehicle = !IsNewVehicle
            );
        }

        public string Reference {
            get => reference;
            // Stored upper-cased, so "abc123" is kept as "ABC123".
            set => SetProperty(ref reference, value.ToUpper());
        }

        public IReadOnlyList<OperationKindViewModel> OperationKindsList {
            get => operationKindsList;
            private set => SetProperty(ref operationKindsList, value);
        }

        public IReadOnlyList<CompetenceViewModel> CompetencesList {
            get => competencesList;
            private set => SetProperty(ref competencesList, value);
        }

        public OperationKindViewModel? OperationKind {
            get => operationKind;
            set => SetProperty(ref operationKind, value);
        }

        public CompetenceViewModel? Competence {
            get => competence;
            set => SetProperty(ref competence, value);
        }

        public bool IsNewVehicle {
            get => isNewVehicle;
            set {
                // ReferenceLabel and ReferenceHint are derived from this flag, so they are
                // re-raised with it.
                if (SetProperty(ref isNewVehicle, value)) {
                    OnPropertyChanged(nameof(ReferenceLabel));
                    OnPropertyChanged(nameof(ReferenceHint));
                }
            }
        }

        public IRelayCommand ToggleIsNewVehicleCommand { get; private set; }

        public string ReferenceLabel => IsNewVehicle
            ? "Referencia"
            : "Dominio";

        public string ReferenceHint => IsNewVehicle
            ? "(Sin referencia)"
            : "(Sin dominio)";

        private void RefreshOperationKindsList() {
            // Sorted by name with a null in front, so index 0 is the blank entry.
            OperationKindsList = Velvelio.App.Models.OperationKind.NewQuery()
                .OrderBy(nameof(Velvelio.App.Models.OperationKind.Name))
                .Get()
                .Prepend(null!)
                .Select(m => new OperationKindViewModel(m))
                .ToList();

            // Count 2 means one real record plus the blank entry, so that record is chosen; with
            // zero or several records the blank entry at index 0 is chosen.
            OperationKind = OperationKindsList.Count == 2
                ? OperationKindsList[1]
                : OperationKindsList[0];
        }

        private void RefreshCompetencesList() {
            CompetencesList = Velvelio.App.Models.Competence.NewQuery()
                .OrderBy(nameof(Velvelio.App.Models.Competence.Name))
                .Get()
                .Prepend(null!)
                .Select(m => new CompetenceViewModel(m))
                .ToList();

            // Same rule as for operation kinds: a single competence is selected automatically.
            Competence = CompetencesList.Count == 2
                ? CompetencesList[1]
                : CompetencesList[0];
        }


        protected override void OnActivated() {
            base.OnActivated();
            RefreshOperationKindsList();
            RefreshCompetencesList();
            // Must run after both refreshes, since it searches the new lists and overrides their
            // automatic selection.
            LoadDropdownPreferences();
        }

        public void FillFromSale(Sale sale) {
            OperationKind = new OperationKindViewModel(sale.OperationKind!);
            Competence = new CompetenceViewModel(sale.Competence!);
            Reference = sale.Reference ?? string.Empty;
            IsNewVehicle = sale.IsNewVehicle;
        }

        public void FillSaleBuilder(SaleBuilder builder) {
            // The blank entry has no model, so both it and a null selection send null to the
            // builder.
            builder.OperationKind = OperationKind?.Model;
            builder.Competence = Competence?.Model;
            builder.Reference = Reference;
            builder.IsNewVehicle = IsNewVehicle;
        }

        public void Receive(EntityChangedMessage<Competence> message) {
            // Refreshing re-applies the count rule and replaces the current selection; saved
            // preferences are not reapplied here.
            RefreshCompetencesList();
        }

        public void Receive(EntityChangedMessage<OperationKind> message) {
            RefreshOperationKindsList();
        }

        //
        // Remember last selected dropdown values
        //

        public void SaveDropdownPreferences() {
            SharedValue.UpdateUserPreferences(prefs => {
                // Ids are null when nothing or the blank entry is selected.
                prefs.LastUsedCompetenceId = Competence?.Model?.Id;
                prefs.LastUsedOperationKindId = OperationKind?.Model?.Id;
            });
        }

        public void LoadDropdownPreferences() {
            var prefs = SharedValue.GetUserPreferences();
            // A null saved id matches the blank entry, whose Model?.Id is null; a saved id missing
            // from the list leaves the selection null rather than blank.
            Competence = CompetencesList
                .FirstOrDefault(m => m.Model?.Id == prefs.LastUsedCompetenceId);
            OperationKind = OperationKindsList
                .FirstOrDefault(m => m.Model?.Id == prefs.LastUsedOperationKindId);
        }
    }
}
