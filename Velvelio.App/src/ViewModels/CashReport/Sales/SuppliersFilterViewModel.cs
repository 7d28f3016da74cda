/*
 * Controls which supplier tab the parent details view shows. It turns the context's supplier
 * groups into tabs, splits them into suppliers and other products, and keeps their totals. Each
 * change of SupplierGroups, or a change notification that names no property, makes Refresh build
 * fresh tab instances, so references to old tabs must be remapped; lastSelectedTab remembers where
 * to return when the filter is selected again. Every tab change goes through SelectTab, which sets
 * parent.CurrentTab only for a tab from the current list or for the summary tab.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.ViewModels.CashReport.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport.Sales
{
    public class SuppliersFilterViewModel : ObservableObject, ICashRegisterFilter
    {
        /// <summary>
        /// Created once and kept across refreshes, so a remembered summary selection stays valid
        /// after the groups change.
        /// </summary>
        private readonly ICashRegisterTab summaryTab;
        private ICashRegisterTab lastSelectedTab;
        private decimal total;
        private decimal suppliersTotal;
        private readonly BaseDetailsViewModel parent;
        private IList<SuppliersTabViewModel> allOptionsList = new List<SuppliersTabViewModel>();
        private IList<SuppliersTabViewModel> suppliersList = new List<SuppliersTabViewModel>();
        private IList<SuppliersTabViewModel> otherProductsList = new List<SuppliersTabViewModel>();

        public IList<SuppliersTabViewModel> SuppliersList
        {
            get => suppliersList;
            protected set => SetProperty(ref suppliersList, value);
        }

        public IList<SuppliersTabViewModel> OtherProductsList
        {
            get => otherProductsList;
            protected set => SetProperty(ref otherProductsList, value);
        }

        /// <summary>
        /// While there are no supplier groups the parent's empty tab stands in for the summary.
        /// </summary>
        public ICashRegisterTab SummaryTab => allOptionsList.Count > 0 ? summaryTab : parent.EmptyTab;
        public IRelayCommand<ICashRegisterTab> SelectTabCommand { get; }

        public decimal Total
        {
            get => total;
            protected set => SetProperty(ref total, value);
        }

        public decimal SuppliersTotal
        {
            get => suppliersTotal;
            protected set => SetProperty(ref suppliersTotal, value);
        }

        public bool GroupByCompetence
        {
            // Reads and writes the context directly, so the setting is shared with everything else
            // that uses that context.
            get { return parent.Context.GroupByCompetence; }
            set { parent.Context.GroupByCompetence = value; }
        }

        public SuppliersFilterViewModel(BaseDetailsViewModel parent)
        {
            this.parent = parent;
            SelectTabCommand = new RelayCommand<ICashRegisterTab>(SelectTab);
            summaryTab = new SummaryTableTabViewModel(parent, SummaryTableTabViewModel.SummaryKind.Suppliers);
            // Refresh first runs on the context's next change notification, and the lists stay
            // empty until then.
            this.parent.Context.PropertyChanged += Context_PropertyChanged;
        }

        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name is the usual way to announce that every property
            // changed.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(CashReportDataContext.SupplierGroups))
            {
                Refresh();
            }
        }

        private void SelectTab(ICashRegisterTab tab)
        {
            if (tab == null)
            {
                return;
            }

            if (tab == parent.CurrentTab)
            {
                return;
            }

            // A stale tab from before the last refresh, or any tab this filter does not own, is
            // ignored; while there are no groups, SummaryTab is the parent's empty tab, and that
            // tab is accepted.
            if (allOptionsList.Contains(tab) || tab == SummaryTab)
            {
                lastSelectedTab = tab;
                parent.CurrentTab = tab;
            }
        }

        private void Refresh()
        {
            allOptionsList = parent.Context.SupplierGroups.Select(g => new SuppliersTabViewModel(g)).ToList();
            SuppliersList = allOptionsList.Where(x => x.Type == SupplierGroupType.Supplier).ToList();
            OtherProductsList = allOptionsList.Where(x => x.Type != SupplierGroupType.Supplier).ToList();
            // Total covers every group, debts and amendments included, while SuppliersTotal covers
            // supplier groups only.
            Total = allOptionsList.Sum(o => o.Amount);
            SuppliersTotal = SuppliersList.Sum(o => o.Amount);

            // A remembered tab from the previous list is an old instance, so it falls back to the
            // summary; the kept summaryTab itself survives a refresh.
            if (lastSelectedTab == null || (lastSelectedTab != summaryTab && !allOptionsList.Contains(lastSelectedTab)))
            {
                lastSelectedTab = SummaryTab;
            }

            // When nothing is shown, the first group is opened; with no groups FirstOrDefault
            // gives null, which SelectTab ignores.
            if (parent.CurrentTabIsEmpty)
            {
                SelectTab(allOptionsList.FirstOrDefault());
            }

            // The open supplier tab is an old instance, so it is swapped for the new tab of the
            // same group (type, account and competence, compared by key), or for the first tab if
            // that group is gone.
            if (parent.CurrentTab is SuppliersTabViewModel vm)
            {
                var matchingOption = allOptionsList.FirstOrDefault(x => x.Type == vm.Type && Equals(x.Account, vm.Account) && Equals(x.Competence, vm.Competence));
                if (matchingOption == null)
                {
                    matchingOption = allOptionsList.FirstOrDefault();
                }
                if (matchingOption != null)
                {
                    SelectTab(matchingOption);
                }
            }
        }

        public void OnFilterSelected()
        {
            // A summary table tab being shown, even one of another kind, is replaced by this
            // filter's summary; if it is already this one, SelectTab leaves it as is.
            if (parent.CurrentTab is SummaryTableTabViewModel)
            {
                SelectTab(SummaryTab);
            }
            else
            {
                // Goes back to the tab chosen last, or to the summary if none was chosen or it was replaced by a refresh.
                SelectTab(lastSelectedTab ?? SummaryTab);
            }
        }

        /// <summary>
        /// There is nothing to undo here; lastSelectedTab is kept for the next OnFilterSelected.
        /// </summary>
        public void OnFilterDeselected()
        {
        }
    }


}
