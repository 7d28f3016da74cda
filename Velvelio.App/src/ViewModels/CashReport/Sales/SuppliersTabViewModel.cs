/*
 * Presents one supplier group as a tab that lists its sale lines, filtered by the tab's own
 * Filters and sorted by sale creation time. The group supplies the account, type, competence and
 * total, and the titles and icon are derived from these. Filters are set up lazily on the first
 * selection, and the list is rebuilt on every selection and every filter change.
 * OpenAccountCommand navigates to the transactions of the group's account through the service
 * locator.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.CashReport.Data;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Masters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport.Sales
{
    public class SuppliersTabViewModel : ObservableObject, ICashRegisterTab
    {
        private bool isTabSelected;
        private IList<SaleLineViewModel> linesList = new List<SaleLineViewModel>();
        private readonly SupplierGroup group;
        private bool initialized;

        public Account Account => group.Account;
        public SupplierGroupType Type => group.Type;
        public Competence Competence => group.Competence;
        public string CompetenceName => Competence?.Name;
        /// <summary>
        /// Only the three known group types have names; any other type throws
        /// NotSupportedException, as Title does.
        /// </summary>
        public string AccountName =>
            Type switch
            {
                SupplierGroupType.Supplier => Account.Name,
                SupplierGroupType.ClientDebt => "Pagos de deudas existentes",
                SupplierGroupType.Ammendment => "Enmiendas",
                _ => throw new NotSupportedException(),
            };
        public decimal Amount => group.Total;
        /// <summary>
        /// Counts the entries of group.Sales, each pairing a line with its sale, so the count
        /// ignores the current filters.
        /// </summary>
        public int Count => group.Sales.Count;
        public bool AmountIsNegative => Amount < 0;
        public IconChar Icon =>
            Type switch
            {
                SupplierGroupType.Supplier => IconChar.Building,
                SupplierGroupType.ClientDebt => IconChar.WeightHanging,
                SupplierGroupType.Ammendment => IconChar.Fire,
                _ => default,
            };
        /// <summary>
        /// A supplier group with a competence gets the competence name in parentheses; for example,
        /// account X with competence Y gives "Trámites de X (Y)".
        /// </summary>
        public string Title => Type switch
        {
            SupplierGroupType.Supplier => CompetenceName == null ?
                $"Trámites de {Account.Name}" :
                $"Trámites de {Account.Name} ({CompetenceName})",
            SupplierGroupType.ClientDebt => "Pagos de deudas existentes",
            SupplierGroupType.Ammendment => "Enmiendas de cajas anteriores",
            _ => throw new NotSupportedException(),
        };

        public bool IsTabSelected
        {
            get => isTabSelected;
            set => SetProperty(ref isTabSelected, value);
        }

        public IList<SaleLineViewModel> LinesList
        {
            get => linesList;
            set => SetProperty(ref linesList, value);
        }

        public FiltersViewModel Filters { get; } = new FiltersViewModel();

        public IRelayCommand OpenAccountCommand { get; }

        public SuppliersTabViewModel(SupplierGroup group)
        {
            this.group = group;
            OpenAccountCommand = new RelayCommand(OpenAccount);

            // Filter changes rebuild the list even if the tab has never been selected.
            Filters.FiltersChanged += (sender, e) => UpdateLinesList();
        }

        /// <summary>
        /// The initialized flag makes Filters get set up only once, and the predicate limits it to
        /// sale transactions.
        /// </summary>
        private void Initialize()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Filters.Initialize(type => type == TransactionType.Sale);
        }

        private void OpenAccount()
        {
            // Without an account the command does nothing.
            if (Account != null)
            {
                Ioc.Default.GetRequiredService<INavigationService>().Navigate<AccountTransactionsMasterViewModel>(Account);
            }
        }

        public void OnTabSelected()
        {
            Initialize();
            IsTabSelected = true;
            UpdateLinesList();
        }

        public void OnTabDeselected()
        {
            IsTabSelected = false;
        }

        private void UpdateLinesList()
        {
            // OrderBy is stable, so sales with equal CreatedAt keep the order they have in the
            // group.
            LinesList = group
                .Sales
                .Where(x => Filters.Match(x.Sale.Transaction))
                .Select(x => new SaleLineViewModel(x.SaleLine, x.Sale))
                .OrderBy(x => x.Sale.CreatedAt)
                .ToList();
        }
    }
}
