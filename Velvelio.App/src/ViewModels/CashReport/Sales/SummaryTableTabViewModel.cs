/*
 * Shows the sales of the parent's context as a summary grid, built by SummaryTableBuilder from
 * sale lines or from payments depending on Kind. Nothing is built until the tab is selected, and
 * the grid is rebuilt on every selection, so it reflects the sales the context holds at that
 * moment. The builder's rows and columns are copied into view models, and change notifications are
 * raised by hand because those properties have plain setters.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport.Sales
{
    public class SummaryTableTabViewModel : ObservableObject, ICashRegisterTab
    {
        private bool isTabSelected;

        /// <summary>
        /// Any kind other than Suppliers, Payments included, gets the payment-form title.
        /// </summary>
        public string Title => Kind switch
        {
            SummaryKind.Suppliers => "Trámites por producto",
            _ => "Trámites por forma de pago",
        };

        public BaseDetailsViewModel Parent { get; protected set; }
        public decimal Total { get; protected set; }
        public SummaryKind Kind { get; }

        public bool IsTabSelected
        {
            get => isTabSelected;
            set => SetProperty(ref isTabSelected, value);
        }

        public IList<SummaryTableRowViewModel> Rows { get; protected set; } = new List<SummaryTableRowViewModel>();
        public IList<SummaryTableColumnViewModel> Columns { get; protected set; } = new List<SummaryTableColumnViewModel>();

        public SummaryTableTabViewModel(BaseDetailsViewModel parent, SummaryKind kind)
        {
            Parent = parent;
            Kind = kind;
        }

        public void OnTabSelected()
        {
            var builder = new SummaryTableBuilder();
            var sales = Parent.Context.Sales;
            var summaryTable = Kind == SummaryKind.Suppliers ?
                builder.GetSummaryTableForSuppliers(sales) :
                builder.GetSummaryTableForPayments(sales);

            // Each row keeps the builder's cell array as is, so its values line up with Columns by
            // index.
            Rows = 
                summaryTable
                    .Rows
                    .Select(row => new SummaryTableRowViewModel(row.Sale, row.Cells))
                    .ToList();

            Columns = 
                summaryTable
                    .Columns
                    .Select(col => new SummaryTableColumnViewModel(col.Type, col.Name, col.Total))
                    .ToList();
            Total = summaryTable.Total;

            // Rows, Columns and Total do not notify from their setters, so bindings learn of the
            // new values only here.
            OnPropertyChanged(nameof(Rows));
            OnPropertyChanged(nameof(Columns));
            OnPropertyChanged(nameof(Total));

            IsTabSelected = true;
        }

        public void OnTabDeselected()
        {
            IsTabSelected = false;
        }

        /// <summary>
        /// One grid row: the sale and, for each column, its summed amount, or null where the sale
        /// had no movement on that account.
        /// </summary>
        public class SummaryTableRowViewModel
        {
            public SaleViewModel Sale { get; }
            public decimal?[] PaymentsByAccount { get; }

            public SummaryTableRowViewModel(Sale sale, decimal?[] paymentsByAccount)
            {
                Sale = new SaleViewModel(sale);
                PaymentsByAccount = paymentsByAccount;
            }
        }

        public class SummaryTableColumnViewModel
        {
            public IconChar Icon { get; }
            public string Name { get; }
            public decimal Total { get; }

            /// <summary>
            /// The icon is derived from the account type through AccountViewModel.GetIcon.
            /// </summary>
            public SummaryTableColumnViewModel(AccountType type, string name, decimal total)
            {
                Icon = AccountViewModel.GetIcon(type);
                Name = name;
                Total = total;
            }
        }

        public enum SummaryKind
        {
            Suppliers,
            Payments
        }
    }
}
