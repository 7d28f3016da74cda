/*
 * Builds one tab per payment group of sales, plus a fixed summary tab, and keeps the parent's
 * current tab in step. The filter view model rebuilds its tabs and Total whenever the context
 * reports a change to PaymentGroups or to all properties. After each rebuild it remembers the
 * summary tab as the one to restore. Each payment tab sets up its own FiltersViewModel on first
 * selection, with only the Sale type offered. It lists the group's sale and payment pairs in the
 * order the sales were created. SummaryTable and SummaryTableRow hold a grid of nullable amounts
 * per sale, with a grand total taken from the column totals.
 */
using System;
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

namespace Velvelio.App.ViewModels.CashReport.Sales {
    public class PaymentsFilterViewModel : ObservableObject, ICashRegisterFilter {
        private ICashRegisterTab? lastSelectedTab;
        private readonly BaseDetailsViewModel parent;
        /// <summary>
        /// Holds the sum of all group totals. It is recomputed on every Refresh.
        /// </summary>
        private decimal total;

        public IList<PaymentsTabViewModel> OptionsList {
            get => optionsList;
            protected set => SetProperty(ref optionsList, value);
        }

        public IRelayCommand<ICashRegisterTab> SelectTabCommand { get; }

        public ICashRegisterTab SummaryTab { get; }

        public decimal Total {
            get => total;
            protected set => SetProperty(ref total, value);
        }

        private IList<PaymentsTabViewModel> optionsList = new List<PaymentsTabViewModel>();

        public PaymentsFilterViewModel(BaseDetailsViewModel parent) {
            this.parent = parent;
            SelectTabCommand = new RelayCommand<ICashRegisterTab>(SelectTab);
            // The summary tab is created once and kept across refreshes, unlike the group tabs.
            // This keeps reference comparisons with it valid.
            SummaryTab = new SummaryTableTabViewModel(parent, SummaryTableTabViewModel.SummaryKind.Payments);
            this.parent.Context.PropertyChanged += Context_PropertyChanged;
        }

        private void Context_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(CashReportDataContext.PaymentGroups)) {
                Refresh();
            }
        }

        private void SelectTab(ICashRegisterTab? tab) {
            if (tab is null) {
                return;
            }
            // Picking the tab that is already current does nothing, so the parent's CurrentTab
            // setter is not run again.
            if (tab == parent.CurrentTab) {
                return;
            }
            // The summary tab is accepted even though it is never in OptionsList.
            if (OptionsList.Contains(tab) || tab == SummaryTab) {
                lastSelectedTab = tab;
                parent.CurrentTab = tab;
            }
        }

        private void Refresh() {
            // generate all tabs list
            OptionsList = parent.Context.PaymentGroups.Select(g => new PaymentsTabViewModel(g))
                .ToList();
            // For example, groups totalling 120.50 and -20.00 give 100.50. No groups give 0.
            Total = OptionsList.Sum(o => o.Amount);
            // select last or first tab
            if (lastSelectedTab is null || (lastSelectedTab != SummaryTab && !OptionsList.Contains(lastSelectedTab))) {
                lastSelectedTab = SummaryTab;
            }
            if (parent.CurrentTabIsEmpty) {
                // When the parent has no current tab, the first group tab is picked, not the
                // summary tab. With no groups, FirstOrDefault returns null and nothing is
                // selected.
                SelectTab(OptionsList.FirstOrDefault());
            }
        }

        public void OnFilterSelected() {
            // If any summary tab is current, including one belonging to another filter, this
            // filter switches to its own summary tab. That keeps the summary view when moving
            // between filters.
            if (parent.CurrentTab is SummaryTableTabViewModel) {
                SelectTab(SummaryTab);
            } else {
                SelectTab(lastSelectedTab ?? SummaryTab);
            }
        }

        public void OnFilterDeselected() {
        }

    }

    public class PaymentsTabViewModel : ObservableObject, ICashRegisterTab {
        private bool isTabSelected;
        private IList<SalePaymentViewModel> linesList = new List<SalePaymentViewModel>();

        private readonly PaymentGroup group;
        private bool initialized;

        public Account? Account => group.Account;

        /// <summary>
        /// Cash and PaymentMethod groups use the account's name, which is assumed non-null. The
        /// other known types use fixed labels, and any other type throws.
        /// </summary>
        public string AccountName {
            get {
                return Type switch {
                    PaymentGroupType.Cash => Account!.Name!,
                    PaymentGroupType.PaymentMethod => Account!.Name!,
                    PaymentGroupType.ClientDeposit => "Depósito",
                    PaymentGroupType.ClientDebt => "Pagos a deuda",
                    PaymentGroupType.Ammendment => "Enmiendas",
                    _ => throw new NotSupportedException(),
                };
            }
        }

        public decimal Amount => group.Total;

        public int Count => group.Sales.Count;

        public PaymentGroupType Type => group.Type;

        /// <summary>
        /// Unlike AccountName and Title, an unknown type gives the default icon instead of
        /// throwing.
        /// </summary>
        public FontAwesome.Sharp.IconChar Icon {
            get {
                return Type switch {
                    PaymentGroupType.Cash => FontAwesome.Sharp.IconChar.CashRegister,
                    PaymentGroupType.PaymentMethod => FontAwesome.Sharp.IconChar.CreditCard,
                    PaymentGroupType.ClientDeposit => FontAwesome.Sharp.IconChar.MoneyCheckAlt,
                    PaymentGroupType.ClientDebt => FontAwesome.Sharp.IconChar.WeightHanging,
                    PaymentGroupType.Ammendment => FontAwesome.Sharp.IconChar.Fire,
                    _ => default,
                };
            }
        }

        public bool AmountIsNegative => Amount < 0.0m;

        public string Title {
            get {
                return Type switch {
                    PaymentGroupType.Cash => $"Pagos en {Account!.Name}",
                    PaymentGroupType.PaymentMethod => $"Pagos con {Account!.Name}",
                    PaymentGroupType.ClientDeposit => "Pagos con depósito",
                    PaymentGroupType.ClientDebt => "Pagos a deuda",
                    PaymentGroupType.Ammendment => $"Enmiendas de cajas anteriores",
                    _ => throw new NotSupportedException(),
                };
            }
        }
        public bool IsTabSelected {
            get => isTabSelected;
            set => SetProperty(ref isTabSelected, value);
        }

        public IList<SalePaymentViewModel> LinesList {
            get => linesList;
            private set => SetProperty(ref linesList, value);
        }

        public IRelayCommand OpenAccountCommand { get; }

        public FiltersViewModel Filters { get; } = new FiltersViewModel();

        public PaymentsTabViewModel(PaymentGroup group) {
            this.group = group;
            OpenAccountCommand = new RelayCommand(OpenAccount);
            Filters.FiltersChanged += (sender, e) => UpdateLinesList();
        }

        private void Initialize() {
            if (initialized) return;
            initialized = true;
            // Transaction type filtering here only offers the Sale type.
            Filters.Initialize(type => type == TransactionType.Sale);
        }

        private void OpenAccount() {
            if (Account is not null) {
        Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(Account);
            }
        }

        public void OnTabSelected() {
            Initialize();
            IsTabSelected = true;
            UpdateLinesList();
        }

        public void OnTabDeselected() {
            IsTabSelected = false;
        }

        private void UpdateLinesList() {
            // Each entry pairs a payment with its sale. Filtering uses the sale's transaction,
            // which is assumed non-null, and sorting uses the sale's creation time, earliest
            // first.
            LinesList = group.Sales.Where(x => Filters.Match(x.sale.Transaction!))
                .Select(x => new SalePaymentViewModel(x.payment, x.sale))
                .OrderBy(x => x.Sale.CreatedAt)
                .ToList();
        }

    }

    /// <summary>
    /// Total is set from the column totals once, at construction. Later changes to Columns or Total
    /// do not recompute each other.
    /// </summary>
    public class SummaryTable {
        public decimal Total { get; set; }

        public IList<SummaryTableRow> Rows { get; set; } = new List<SummaryTableRow>();

        public IList<SummaryTableColumn> Columns { get; set; } = new List<SummaryTableColumn>();

        public SummaryTable(IList<SummaryTableRow> rowsList, IList<SummaryTableColumn> columns) {
            Rows = rowsList;
            Columns = columns;
            // For example, columns totalling 50 and 30 give a Total of 80. No columns give 0.
            Total = columns.Sum(c => c.Total);
        }
    }

    public class SummaryTableRow {
        public Sale Sale { get; }

        public decimal?[] Cells { get; }

        /// <summary>
        /// One cell is made per column, and each starts as null, so an unfilled cell stays distinct
        /// from a cell holding zero.
        /// </summary>
        public SummaryTableRow(Sale sale, int cellsCount) {
            Sale = sale;
            Cells = new decimal?[cellsCount];
        }
    }

}
