using System;
using Rollbar;

#nullable enable
namespace Velvelio.App.Services
{
    /// <summary>
    /// Error reporting through Rollbar. It sends nothing unless an access token is given in the
    /// ZENROVEL_ROLLBAR_TOKEN environment variable; without one, reporting stays disabled.
    /// </summary>
    public static class RollbarService
    {
        private static bool isEnabled;

        public static void ConfigureRollbar()
        {
            var accessToken = Environment.GetEnvironmentVariable("ZENROVEL_ROLLBAR_TOKEN");
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                // The logger is enabled by default and would try to reach the server; switching it
                // off keeps every direct RollbarLocator call silent too.
                RollbarLocator.RollbarInstance.Config.RollbarDeveloperOptions.Reconfigure(
                    new RollbarDeveloperOptions { Enabled = false, Transmit = false });
                isEnabled = false;
                return;
            }

            var config = new RollbarInfrastructureConfig(accessToken, Constants.Environment);
            config.RollbarLoggerConfig.RollbarPayloadAdditionOptions.Reconfigure(
                new RollbarPayloadAdditionOptions { CodeVersion = Constants.CurrentCommit });
            RollbarInfrastructure.Instance.Init(config);
            isEnabled = true;
        }

        /// <summary>
        /// Returns whether the report was sent.
        /// </summary>
        public static bool ReportException(Exception exception)
        {
            if (!isEnabled)
            {
                return false;
            }

            try
            {
                // Blocking, because the app may end right after the report.
                RollbarLocator.RollbarInstance.AsBlockingLogger(TimeSpan.FromSeconds(5)).Critical(exception);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SetRollbarReportingUser(string deviceId, string? email, string? name)
        {
            var person = new Rollbar.DTOs.Person(deviceId) { Email = email, UserName = name };
            RollbarLocator.RollbarInstance.Config.RollbarPayloadAdditionOptions.Reconfigure(
                new RollbarPayloadAdditionOptions { Person = person, CodeVersion = Constants.CurrentCommit });
        }
    }
}
