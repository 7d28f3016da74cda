/*
 * Backs the start page by exposing the eight newest transactions, a count of transactions dated in
 * the last seven days, and a licence-expiry warning, along with commands that pass a target view
 * model to the navigation service. The transaction data is reloaded on every navigation to the
 * page and whenever an EntityChangedMessage<Transaction> arrives. The licence text is computed in
 * the constructor and again on each LicenceLoadedMessage. The RegisterAll call in the constructor
 * is what routes both message types to the Receive methods.
 */
using Humanizer;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Policies;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.ViewModels.Stats;
using Velvelio.App.ViewModels.Startup;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FontAwesome.Sharp;
using Velvelio.App.ViewModels.Controls;

namespace Velvelio.App.ViewModels.Main
{
    /// <summary>
    /// Implementing the two IRecipient interfaces is what lets RegisterAll wire up the Receive
    /// methods, and INavigationPage supplies Title, Icon and the OnNavigatedTo hook.
    /// </summary>
    public class DashboardViewModel : 
        ObservableObject, 
        INavigationPage, 
        IRecipient<EntityChangedMessage<Transaction>>, 
        IRecipient<LicenceLoadedMessage>
    {
        private readonly INavigationService navigationService;
        private readonly LicenceService licenceService;

        public string Title => "Inicio";
        public IconChar Icon => IconChar.Rocket;
        public IList<TransactionViewModel> LatestTransactions
        {
            get => latestTransactions;
            set => SetProperty(ref latestTransactions, value);
        }
        /// <summary>
        /// Recomputed on every read with no change notification, so a permission change or a newly
        /// current cash register shows only when the binding reads it again; true if the user may
        /// view the overview or a current register exists.
        /// </summary>
        public bool ShowCashRegisterButton =>
            Auth.Can(CashRegisterPolicy.ViewOverview) || CashRegister.GetCurrent() is not null;

        public IRelayCommand<TransactionViewModel?> OpenTransactionCommand
        {
            get;
        }
        public IRelayCommand OpenLicenceLoadWindowCommand
        {
            get;
        }
        public IRelayCommand OpenLicenceRequestWindowCommand
        {
            get;
        }
        public IRelayCommand OpenAccountBalanceCommand
        {
            get;
        }
        public IRelayCommand OpenExpensesPerPeriodCommand
        {
            get;
        }
        public IRelayCommand OpenExpensesComparisonCommand
        {
            get;
        }
        public IRelayCommand OpenBusinessStatusCommand
        {
            get;
        }
        public IRelayCommand OpenTransactionsCommand
        {
            get;
        }

        public string LicenceStatusInfoText
        {
            get => licenceStatusInfoText;
            protected set => SetProperty(ref licenceStatusInfoText, value);
        }

        /// <summary>
        /// Starts as an empty list so bindings never see null before the first refresh.
        /// </summary>
        private IList<TransactionViewModel> latestTransactions = new List<TransactionViewModel>();
        /// <summary>
        /// The setter is a plain one without SetProperty, so RefreshTransactions raises the change
        /// notification by hand.
        /// </summary>
        public string TransactionCountInfoText { get; private set; } = "";
        private string licenceStatusInfoText = "";

        public DashboardViewModel(INavigationService navigationService, LicenceService licenceService)
        {
            this.navigationService = navigationService;
            this.licenceService = licenceService;
            OpenTransactionCommand = new RelayCommand<TransactionViewModel?>(OpenTransaction);
            OpenLicenceLoadWindowCommand = new RelayCommand(OpenLicenceLoadWindow);
            OpenLicenceRequestWindowCommand = new RelayCommand(OpenLicenceRequestWindow);
            OpenAccountBalanceCommand = new RelayCommand(OpenAccountBalance);
            OpenExpensesPerPeriodCommand = new RelayCommand(OpenExpensesPerPeriod);
            OpenExpensesComparisonCommand = new RelayCommand(OpenExpensesComparison);
            // Only this command has a canExecute condition, so the button is disabled when
            // Auth.Can denies ViewBusinessStatus.
            OpenBusinessStatusCommand = new RelayCommand(
                execute: OpenBusinessStatus,
                canExecute: () => Auth.Can(GeneralPolicy.ViewBusinessStatus));
            OpenTransactionsCommand = new RelayCommand(OpenTransactions);

            // Subscribes to every IRecipient<T> interface the class implements; the weak reference
            // means the messenger does not keep this view model alive.
            WeakReferenceMessenger.Default.RegisterAll(this);
            // Computes the initial licence text; after this it changes only when a
            // LicenceLoadedMessage arrives.
            UpdateLicenceStatusInfoText();
        }

        private void OpenLicenceRequestWindow()
        {
            navigationService.Navigate<LicenceRequestViewModel>();
        }

        private void OpenLicenceLoadWindow()
        {
            navigationService.Navigate<LicenceLoadViewModel>();
        }

        /// <summary>
        /// Update the info text about the licence.
        /// <para>
        /// <b>For example:</b> "Your Velvelio Express licence is about to expire in 7 days"
        /// </para>
        /// </summary>
        private void UpdateLicenceStatusInfoText()
        {
            Licencing.VelvelioLicence licence = licenceService.GetLicence();

            // A licence with no expiration date skips the warning and falls through to clearing
            // the text.
            if (licence.ExpirationDate is not null)
            {
                // ExpirationDate.Value - UTCTime.Now
                TimeSpan timeLeft = licence.ExpirationDate.Value.Subtract(DateTime.UtcNow);

                // For example, with 3 days left and an alert window of 7 days, the warning is
                // built; with 10 days left the text is cleared.
                if (timeLeft <= Constants.LicenceExpirationAlertTime)
                {
                    string timeLeftText = Services.Licence.LicenceDetailsMessage.GetHumanizedTimeLeft(licence);
                    // Any licence kind other than Trial is described as "de uso".
                    string licenceKind = licence.LicenceKind == Licencing.LicenceKind.Trial ? "de prueba" : "de uso";

                    LicenceStatusInfoText = $"Advertencia: Su licencia {licenceKind} de {Constants.AppName} va a expirar en {timeLeftText}";
                    return;
                }
            }

            // Clears any earlier warning when there is no expiry date or the expiry lies outside
            // the alert window.
            LicenceStatusInfoText = "";
        }

        private void OpenTransaction(TransactionViewModel? transaction)
        {
            // A null command parameter from the view does nothing.
            if (transaction is null) return;
            // Passes the underlying Transaction model, not the view model, as the navigation
            // parameter.
            navigationService.Navigate<TransactionDetailsViewModel>(transaction.Model);
        }

        private void OpenAccountBalance()
        {
            navigationService.Navigate<StatsAccountBalanceViewModel>();
        }

        private void OpenExpensesPerPeriod()
        {
            navigationService.Navigate<StatsExpensesPerPeriodViewModel>();
        }

        private void OpenExpensesComparison()
        {
            navigationService.Navigate<StatsExpensesComparisonViewModel>();
        }

        private void OpenBusinessStatus()
        {
            navigationService.Navigate<BusinessStatusViewModel>();
        }

        private void OpenTransactions()
        {
            navigationService.Navigate<TransactionsMasterViewModel>();
        }

        /// <summary>
        /// Loads the CancelsTransaction relation eagerly and orders the list by CreatedAt, while
        /// the count below filters on TransactionDate, so the two can cover different transactions.
        /// </summary>
        private void RefreshTransactions()
        {
            // Transacciones recientes
            LatestTransactions = Transaction.NewQuery()
                .WithRelation(nameof(Transaction.CancelsTransaction))
                .OrderByDesc(nameof(Transaction.CreatedAt))
                .Take(8)
                .Get()
                .Select(t => new TransactionViewModel(t))
                .ToList();

            // Cantidad de transacciones durante los ultimos 7 dias
            DateTime last7days = DateTime.Today.AddDays(-7);
            // Counts only dates strictly after today's midnight minus seven days; for example, on
            // the 10th the cutoff is the 3rd, so transactions dated from the 4th onward are
            // counted.
            int transactionCount = Transaction.NewQuery()
                .WhereDate(nameof(Transaction.TransactionDate), ">", last7days)
                .Count<int>();

            // Pluralizar
            string transactionsText = transactionCount <= 1 ? "transacción" : "transacciones";

            // Contexto
            TransactionCountInfoText = $"{transactionCount} {transactionsText} en los últimos 7 días";
            // Raised by hand because the property's setter does not notify.
            OnPropertyChanged(nameof(TransactionCountInfoText));
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Each visit to the page reloads the list and the count from the database.
            RefreshTransactions();
        }
        public void Receive(EntityChangedMessage<Transaction> message)
        {
            // Any change to any Transaction reloads both the list and the count.
            RefreshTransactions();
        }
        public void Receive(LicenceLoadedMessage message)
        {
            UpdateLicenceStatusInfoText();
        }
    }
}
