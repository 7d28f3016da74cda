/*
 * Checks the dashboard's latest-transactions list, its seven-day count and opening a transaction
 * from it. It then checks the licence expiry warning, which the dashboard builds when a
 * LicenceLoadedMessage arrives through WeakReferenceMessenger. The second test puts a licence with
 * a chosen expiry into LicenceService's private field by reflection and sends that message itself.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Main;
using Velvelio.Licencing;
using Xunit;

namespace Velvelio.Tests.Reports
{
    public class DashboardTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DashboardShowsTheLatestTransactionsAndTheSevenDayCount(string engine)
        {
            using var app = new TestApp();
            var main = app.StartMain(engine);
            // This opens the dashboard as the first page.
            main.InitializeFirstPage(); // as MainWindow does once loaded
            var dashboard = Assert.IsType<DashboardViewModel>(main.SelectedTab.Page);
            var cash = CashRegister.GetCurrent().CashAccount;
            // A transaction eight days old lies outside the seven-day count but still exists.
            ReportData.Move(Account.GetAdjustmentsAccount(), cash, 10, date: DateTime.Now.AddDays(-8));
            for (int i = 1; i <= 9; i++)
            {
                ReportData.Move(Account.GetAdjustmentsAccount(), cash, i);
            }

            // Every new transaction refreshes the page.
            Assert.Equal(8, dashboard.LatestTransactions.Count);
            // Nine of the ten transactions fall within seven days. The latest list shows only 8 of
            // them.
            Assert.Equal("9 transacciones en los últimos 7 días", dashboard.TransactionCountInfoText);

            // Opening a row navigates to the details page of that same transaction.
            dashboard.OpenTransactionCommand.Execute(dashboard.LatestTransactions[0]);
            Assert.Equal(dashboard.LatestTransactions[0].Model.Id,
                Assert.IsType<Velvelio.App.ViewModels.Details.TransactionDetailsViewModel>(main.SelectedTab.Page).ViewModel.Model.Id);
        }

        [Fact]
        public void LicenceExpiryWarningStartsWithinTheAlertTime()
        {
            using var app = new TestApp();
            var licenceService = app.Get<LicenceService>();
            // The dashboard is built directly, so its text stays empty until a licence message
            // arrives.
            var dashboard = new DashboardViewModel(app.CurrentWindow, licenceService);
            Assert.Equal("", dashboard.LicenceStatusInfoText);

            void ExpiresIn(TimeSpan timeLeft)
            {
                // The stand-in refuses every file, so the last checked licence is given a date by hand;
                // it stays refused.
                typeof(LicenceService).GetField("licence", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(licenceService,
                    new VelvelioLicence { Status = VelvelioLicenceStatus.InvalidSignature, LicenceKind = LicenceKind.Trial,
                        ExpirationDate = DateTime.UtcNow + timeLeft });
                // Sending the message is what makes the dashboard recompute its warning text.
                WeakReferenceMessenger.Default.Send(new LicenceLoadedMessage(licenceService.GetLicence()));
            }

            // One day beyond the alert time there is no warning, and one day inside it there is.
            // StartsWith checks the text only up to the first digit of the time left.
            ExpiresIn(Constants.LicenceExpirationAlertTime + TimeSpan.FromDays(1));
            Assert.Equal("", dashboard.LicenceStatusInfoText);
            ExpiresIn(Constants.LicenceExpirationAlertTime - TimeSpan.FromDays(1));
            Assert.StartsWith($"Advertencia: Su licencia de prueba de {Constants.AppName} va a expirar en 1", dashboard.LicenceStatusInfoText);
        }
    }
}
