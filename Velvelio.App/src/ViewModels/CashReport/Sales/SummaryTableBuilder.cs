/*
 * Turns a set of sales into a grid with one row per sale and one column per account, where each
 * cell holds the sum of that sale's amounts on the column's account. Suppliers and payments share
 * one core routine and differ only in the movements they feed it: sale lines with their prices, or
 * sale payments with their amounts. Columns are gathered, deduplicated and indexed first, then
 * rows are filled and column totals added in the same pass.
 */
using Velvelio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport.Sales
{
    public class SummaryTableBuilder
    {
        public SummaryTable GetSummaryTableForSuppliers(IEnumerable<Sale> sales)
        {
            return GetSummaryTableCore(sales, 
                sale => sale.SaleLines.Select(x => x.Movement.Account), 
                sale => sale.SaleLines.Select(x => (x.Movement.Account, x.Price)));
        }

        public SummaryTable GetSummaryTableForPayments(IEnumerable<Sale> sales)
        {
            return GetSummaryTableCore(sales, 
                sale => sale.SalePayments.Select(x => x.Movement.Account), 
                sale => sale.SalePayments.Select(x => (x.Movement.Account, x.Amount)));
        }

        private SummaryTable GetSummaryTableCore(IEnumerable<Sale> sales, Func<Sale, IEnumerable<Account>> accountsSelector, Func<Sale, IEnumerable<(Account account, decimal amount)>> movementsSelector)
        {
            // ToHashSet keeps one column per value that SummaryTableColumn treats as equal, and
            // the resulting array order fixes each column's position.
            var columns = sales
                .SelectMany(accountsSelector)
                .Select(account => new SummaryTableColumn(account, false))
                .ToHashSet()
                .OrderBy(x => (x.Type, x.Type))
                .ToArray();
            // Index must equal the array position, because cells are addressed through
            // column.Index below.
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i].Index = i;
            }

            var rows = new List<SummaryTableRow>();
            foreach (var sale in sales)
            {
                var row = new SummaryTableRow(sale, columns.Length);

                foreach (var (account, amount) in movementsSelector(sale))
                {
                    // A movement goes to the first column that accepts its account; a movement no
                    // column accepts adds to neither a cell nor a total.
                    var column = columns.FirstOrDefault(x => x.Accepts(account));
                    if (column != null)
                    {
                        var i = column.Index;
                        // A null cell means no movement so far; for example, two lines of 10 and 5
                        // on one account give a cell of 15.
                        row.Cells[i] = (row.Cells[i] ?? 0) + amount;
                        column.Total += amount;
                    }
                }

                rows.Add(row);
            }

            return new SummaryTable(rows, columns);
        }
    }
}
