/*
 * Collects sale lines under one supplier group type, account and competence and keeps a running
 * Total; since only AddSale changes it, Total equals the sum of the prices of the lines added.
 */
using System.Collections.Generic;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.CashReport.Data
{
    public class SupplierGroup
    {
        public SupplierGroupType Type { get; }
        public Account Account { get; }
        public Competence Competence { get; }

        private readonly List<(Sale, SaleLine)> sales = new();

        public SupplierGroup(SupplierGroupType type, Account account, Competence competence)
        {
            Type = type;
            Account = account;
            Competence = competence;
        }

        public decimal Total { get; private set; }

        public IReadOnlyList<(Sale Sale, SaleLine SaleLine)> Sales => sales;

        public void AddSale(Sale sale, SaleLine line)
        {
            sales.Add((sale, line));
            Total += line.Price;
        }
    }
}
