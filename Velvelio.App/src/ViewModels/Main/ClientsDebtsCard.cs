/*
 * Dashboard card that ranks outstanding debts by client. Load runs one grouped query over debts
 * whose account balance is non-zero and sums the result into Total and a debt-count subtitle. It
 * keeps the five largest groups and folds the remainder into a single "Otros" row. Each row gets a
 * command that opens the debts master for its client. Rows without a client id cannot execute that
 * command.
 */
using CommunityToolkit.Mvvm.Input;
using FontAwesome.Sharp;
using Humanizer;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Masters;
using Velvelio.Database;
using SqlKata;
using SqlKata.Execution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.Main
{
    public class ClientsDebtsCard : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// Row shape filled by the grouped query through its column aliases, and also built
        /// directly for the "Otros" aggregate row.
        /// </summary>
        public class ClientDebtInfo
        {
            public long? ClientId { get; set; } = default;
            public string Name { get; set; } = "Clientes de paso";
            public decimal Amount { get; set; } = default;
            public int DebtCount { get; set; } = default;
            public bool IsOthers { get; set; } = false;
            public DateTime? OldestDebtDate { get; set; } = default;
            /// <summary>
            /// Relative wording for the oldest debt produced by Humanizer, where false means the
            /// date is treated as local time. The text is empty when there is no date.
            /// </summary>
            public string InfoText => OldestDebtDate?.Humanize(false) ?? "";
            /// <summary>
            /// A null client id means either debts not linked to any client (walking icon) or the
            /// aggregated remainder row (ellipsis icon).
            /// </summary>
            public IconChar Icon =>
                ClientId == null
                    ? (IsOthers ? IconChar.EllipsisV : IconChar.Walking)
                    : IconChar.Users;
            public IRelayCommand OpenDetailsCommand { get; set; } = default!;
        }
        private readonly INavigationService navigationService;

        public decimal Total { get; private set; } = 0;
        public IReadOnlyList<ClientDebtInfo> MostDebtorsClientsList { get; private set; } = new List<ClientDebtInfo>();
        public string Subtitle { get; private set; } = "";
        public IRelayCommand OpenClientsMasterCommand { get; }

        private readonly int itemsToShow = 5;

        public ClientsDebtsCard(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            OpenClientsMasterCommand = new RelayCommand(OpenClientsMaster);
        }

        public void Load()
        {
            // The left join keeps debts that have no client, and these group under a null
            // ClientId. Groups come back ordered by summed balance, largest first, so the first
            // itemsToShow entries are the largest debtors.
            var allDebtors = DB.Connection()
                .Query("Debts")
                .Join("Accounts", "Debts.AccountId", "Accounts.Id", "=", "inner join")
                .LeftJoin("Clients", "ClientId", "Clients.Id", "=")
                .Where("Accounts.BalanceAmount", "<>", 0)
                .Select("Debts.ClientId as ClientId")
                .Select("Clients.Name as Name")
                .SelectRaw("SUM(Accounts.BalanceAmount) as Amount")
                .SelectRaw("COUNT(*) as DebtCount")
                .SelectRaw("MIN(Debts.CreatedAt) as OldestDebtDate")
                .GroupBy("Debts.ClientId", "Clients.Name")
                .OrderByDesc("Amount")
                .Get<ClientDebtInfo>().ToList();

            // DebtCount is per group, so this sum is the number of debts with a non-zero balance
            // across all groups.
            int debtCount = allDebtors.Sum(d => d.DebtCount);
            Subtitle = debtCount switch
            {
                0 => "No hay deudas pendientes de pago",
                1 => $"{debtCount} deuda pendiente de pago",
                _ => $"{debtCount} deudas pendientes de pago"
            };
            Total = allDebtors.Sum(d => d.Amount);
            MostDebtorsClientsList = allDebtors.Take(itemsToShow).Select(d =>
            {
                d.OpenDetailsCommand = new RelayCommand(() => OpenClientDetails(d));
                return d;
            }).ToList();
            // Example: eight groups produce five ranked rows plus an "Otros" row. Its amount and
            // debt count sum the last three groups, and its date is their earliest non-null date.
            // Min over nullable dates yields null only if all of them are null.
            if (allDebtors.Count > itemsToShow)
            {
                MostDebtorsClientsList = MostDebtorsClientsList.Append(new ClientDebtInfo()
                {
                    IsOthers = true,
                    Name = "Otros",
                    Amount = allDebtors.Skip(itemsToShow).Sum(d => d.Amount),
                    DebtCount = allDebtors.Skip(itemsToShow).Sum(d => d.DebtCount),
                    OldestDebtDate = allDebtors.Skip(itemsToShow).Min(d => d.OldestDebtDate),
                }).ToList();
            }
            // Every listed row, including "Otros", gets a command whose can-execute check blocks
            // rows without a client id.
            foreach (ClientDebtInfo clientDebtInfo in MostDebtorsClientsList)
            {
                clientDebtInfo.OpenDetailsCommand = new RelayCommand(
                    () => OpenClientDetails(clientDebtInfo),
                    () => CanOpenClientDetails(clientDebtInfo)
                );
            }
            OnPropertyChanged(nameof(MostDebtorsClientsList));
            OnPropertyChanged(nameof(Total));
            OnPropertyChanged(nameof(Subtitle));
        }

        private void OpenClientsMaster() => 
            navigationService.Navigate<DebtsMasterViewModel>();

        private void OpenClientDetails(ClientDebtInfo clientDebtInfo)
        {
            if (clientDebtInfo == null)
            {
                return;
            }
            // The client is looked up again at click time. If it no longer exists, nothing
            // happens.
            Client? client = clientDebtInfo.ClientId == null ? null : Client.Find(clientDebtInfo.ClientId.Value);
            if (clientDebtInfo.ClientId != null && client is not null) 
            { 
                navigationService.Navigate<DebtsMasterViewModel>(client);
            }
        }

        private bool CanOpenClientDetails(ClientDebtInfo clientDebtInfo) =>
            clientDebtInfo != null && 
            clientDebtInfo.ClientId != null;
    }
}
