/*
 * Builds one tab per group of "other movements" from the parent's data context and keeps the
 * parent's current tab in step. The filter view model rebuilds its tabs whenever the context
 * reports a change to OtherMovementsGroups or to all properties. It also remembers the last tab
 * picked and restores it through OnFilterSelected. Each tab view model sets up its own
 * FiltersViewModel on first selection, with sales excluded from the type filter. It rebuilds its
 * lines from the group's movements when selected or when its filters change. Commands navigate to
 * the group's account transactions or to a movement's transaction details.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.CashReport.Data;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Masters;

namespace Velvelio.App.ViewModels.CashReport {
    public class OtherMovementsFilterViewModel : ObservableObject, ICashRegisterFilter {
        /// <summary>
        /// This is the tab restored by OnFilterSelected when this filter becomes active again.
        /// </summary>
        private ICashRegisterTab? lastSelectedTab;
        private readonly BaseDetailsViewModel parent;

        public IList<OtherMovementsTabViewModel> OptionsList {
            get => optionsList;
            protected set => SetProperty(ref optionsList, value);
        }

        public IRelayCommand<ICashRegisterTab> SelectTabCommand { get; }

        private IList<OtherMovementsTabViewModel> optionsList = new List<OtherMovementsTabViewModel>();

        public OtherMovementsFilterViewModel(BaseDetailsViewModel parent) {
            this.parent = parent;
            SelectTabCommand = new RelayCommand<ICashRegisterTab>(SelectTab);
            // No refresh runs here, so OptionsList stays empty until the context raises a matching
            // change.
            this.parent.Context.PropertyChanged += Context_PropertyChanged;
        }

        private void Context_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // By the PropertyChanged convention, a null or empty name means every property
            // changed.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(CashReportDataContext.OtherMovementsGroups)) {
                Refresh();
            }
        }

        private void SelectTab(ICashRegisterTab? tab) {
            if (tab is null) {
                return;
            }
            // Only tabs from the current list are accepted. Picking the tab that is already
            // current does nothing, so the parent's CurrentTab setter is not run again.
            if (OptionsList.Contains(tab) && tab != parent.CurrentTab) {
                lastSelectedTab = tab;
                parent.CurrentTab = tab;
            }
        }

        /// <summary>
        /// Each refresh replaces all the tab objects. This drops their filter state, and
        /// lastSelectedTab is moved to the new tab with the same title.
        /// </summary>
        private void Refresh() {
            // generate all tabs
            OptionsList = parent.Context.OtherMovementsGroups.Select(g => new OtherMovementsTabViewModel(g)).ToList();
            // Keeps the same group when it is still listed, else falls back to the first group,
            // or null when there are no groups.
            if (lastSelectedTab is null || !OptionsList.Contains(lastSelectedTab)) {
                // Contains compares references here, and every refresh creates new tab objects, so
                // a previously picked tab is never found and the title lookup decides. For
                // example, a tab titled "Otros movimientos en" plus an account name maps to the
                // new tab with that same title, if one exists.
                var previousTitle = (lastSelectedTab as OtherMovementsTabViewModel)?.Title;
                lastSelectedTab = OptionsList.FirstOrDefault(t => t.Title == previousTitle) ?? OptionsList.FirstOrDefault();
            }
            // The first group is only selected when the parent has no current tab. Otherwise the
            // parent's current tab is left as it is.
            if (parent.CurrentTabIsEmpty) {
                SelectTab(OptionsList.FirstOrDefault());
            }
        }

        /// <summary>
        /// If lastSelectedTab is null, which happens when there are no groups, SelectTab returns
        /// and nothing changes.
        /// </summary>
        public void OnFilterSelected() {
            SelectTab(lastSelectedTab);
        }

        public void OnFilterDeselected() {
        }

    }

    /// <summary>
    /// Wraps one OtherMovementsGroup as a tab. Name, icon, title, amount and count are all read
    /// from that group, and any group type besides Regular and Ammendment throws.
    /// </summary>
    public class OtherMovementsTabViewModel : ObservableObject, ICashRegisterTab {
        private bool isTabSelected;
        private IList<MovementViewModel> linesList = new List<MovementViewModel>();

        private readonly OtherMovementsGroup group;
        /// <summary>
        /// Makes filter setup run once per tab object. Because Refresh replaces the tabs, new
        /// objects start with this flag unset.
        /// </summary>
        private bool initialized;

        public string AccountName {
            get {
                return group.Type switch {
                    OtherMovementsGroupType.Regular => group.Account!.Name!,
                    OtherMovementsGroupType.Ammendment => "Enmiendas",
                    _ => throw new System.NotImplementedException(),
                };
            }
        }

        public Account? Account => group.Account;

        public decimal Amount => group.Total;

        public int Count => group.Movements.Count;

        public FontAwesome.Sharp.IconChar Icon {
            get {
                return group.Type switch {
                    OtherMovementsGroupType.Regular => FontAwesome.Sharp.IconChar.CashRegister,
                    OtherMovementsGroupType.Ammendment => FontAwesome.Sharp.IconChar.Fire,
                    _ => throw new System.NotImplementedException(),
                };
            }
        }

        public bool AmountIsNegative => Amount < 0.0m;

        public string Title {
            get {
                return group.Type switch {
                    OtherMovementsGroupType.Regular => $"Otros movimientos en {group.Account!.Name}",
                    OtherMovementsGroupType.Ammendment => $"Enmiendas de cajas anteriores",
                    _ => throw new System.NotImplementedException(),
                };
            }
        }
        public bool IsTabSelected {
            get => isTabSelected;
            set => SetProperty(ref isTabSelected, value);
        }

        public IList<MovementViewModel> LinesList {
            get => linesList;
            set => SetProperty(ref linesList, value);
        }

        public IRelayCommand<MovementViewModel> ViewCommand { get; }

        public IRelayCommand OpenAccountCommand { get; }

        public FiltersViewModel Filters { get; } = new FiltersViewModel();

        public OtherMovementsTabViewModel(OtherMovementsGroup group) {
            this.group = group;
            ViewCommand = new RelayCommand<MovementViewModel>(OpenDetails);
            OpenAccountCommand = new RelayCommand(OpenAccount);
            // Lines are rebuilt on every filter change, whether or not this tab is selected.
            Filters.FiltersChanged += (sender, e) => UpdateLinesList();
        }

        private void Initialize() {
            if (initialized) return;
            initialized = true;
            // Transaction type filtering here only offers types other than Sale.
            Filters.Initialize(type => type != TransactionType.Sale);
        }

        private void OpenAccount() {
            if (group.Account is not null) {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(group.Account);
            }
        }

        private void OpenDetails(MovementViewModel? lineVM) {
            if (lineVM is null) {
                return;
            }
            // The null-forgiving operator assumes every movement has a transaction.
            Ioc.Default.GetRequiredService<INavigationService>().Navigate<Details.TransactionDetailsViewModel>(lineVM.Model.Transaction!);
        }

        public void OnTabSelected() {
            Initialize();
            IsTabSelected = true;
            // The lines are rebuilt on each selection, so they reflect the group's current
            // movements and filters.
            UpdateLinesList();
        }

        public void OnTabDeselected() {
            IsTabSelected = false;
        }

        private void UpdateLinesList() {
            // Keeps only movements whose transaction passes the filters, wraps them and sorts them
            // by date, earliest first. A new list is assigned each time, so SetProperty sees a
            // different reference and raises a change.
            LinesList = group.Movements.Where(m => Filters.Match(m.Transaction))
                .Select(m => new MovementViewModel(m))
                .OrderBy(l => l.TransactionDate)
                .ToList();
        }
    }

}
