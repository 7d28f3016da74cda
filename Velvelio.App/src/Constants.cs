using System;
using System.IO;

namespace Velvelio
{
    /// <summary>
    /// Fixed values of the program: name, version, data paths, timers and contact details.
    /// Links and contact details are placeholders; ZENROVEL_CONTACT_FORM_ENDPOINT overrides the
    /// licence request endpoint.
    /// </summary>
    public static class Constants
    {
        public const string AppName = "ZenroVel";

        /// <summary>
        /// Must be at least the minimum client version the migrations set.
        /// </summary>
        public static readonly int[] ClientVersion = { 6, 0, 0 };
        public static string AppDisplayVersion => string.Join(".", ClientVersion);
        public static string CurrentCommit => App.Properties.Resources.CurrentCommit;

#if DEBUG
        public static readonly string Environment = "development";
#else
        public static readonly string Environment = "production";
#endif

        public const string DefaultDatabaseName = "zenrovel";

        private static readonly string StorageDirectory = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), AppName);

        /// <summary>
        /// Creates the data folder if needed and returns its path.
        /// </summary>
        public static string GetStorageDirectory()
        {
            Directory.CreateDirectory(StorageDirectory);
            return StorageDirectory;
        }

        public static string LogsFolder => Path.Combine(StorageDirectory, "Logs");
        public static string SettingsPath => Path.Combine(StorageDirectory, "settings.json");
        public static string LicencePath => Path.Combine(StorageDirectory, "licence.lic");
        public static string PreviousLicencePath => Path.Combine(StorageDirectory, "previous_licence.lic");
        public static string DefaultSqlitePath => Path.Combine(StorageDirectory, "zenrovel.db");

        public static readonly TimeSpan LicenceTimerInterval = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan LicenceExpirationAlertTime = TimeSpan.FromDays(15);

        public const string WebsiteUrl = "https://example.invalid/";
        public const string WebsiteLabel = "example.invalid";
        public const string WebsiteDownloadUrl = "https://example.invalid/descargas";
        public const string HelpUrl = "https://example.invalid/ayuda";
        public const string WhatsAppLink = "https://example.invalid/whatsapp";
        public const string ContactEmail = "soporte@example.invalid";
        public const string ContactPhone = "(000) 000 0000";

        public static string ContactFormEndpoint =>
            System.Environment.GetEnvironmentVariable("ZENROVEL_CONTACT_FORM_ENDPOINT") ?? "https://example.invalid/licencias";
        public const string ContactFormReferer = WebsiteUrl;
        public static readonly bool ContactFormSendAsJson = false;
    }
}
