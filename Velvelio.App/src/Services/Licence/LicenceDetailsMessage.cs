/*
 * Builds the Spanish licence description shown to the user: one line per fact, joined with "\n".
 * The status line comes first for every status, the customer and validity lines appear only when
 * the status is Ok, and the device code comes last. The time left before expiry is worded with
 * Humanizer, and each status is mapped to its text by a switch.
 */
using System;
using Humanizer;
using Humanizer.Localisation;
using Velvelio.Licencing;

namespace Velvelio.App.Services.Licence
{
    /// <summary>
    /// Texts that describe a licence to the user.
    /// </summary>
    public static class LicenceDetailsMessage
    {
        /// <summary>
        /// Status and device code, plus customer, kind and validity when the licence is valid.
        /// </summary>
        public static string GetLicenceDetails(VelvelioLicence licence)
        {
            var details = $"Estado de la licencia: {GetStatusText(licence)}";

            if (licence.Status == VelvelioLicenceStatus.Ok)
            {
                // Any licence kind other than Trial is shown as commercial use.
                details += $"\nTipo de licencia: {(licence.LicenceKind == LicenceKind.Trial ? "De prueba" : "De uso comercial")}";
                details += $"\nTitular: {licence.CustomerName}";
                details += $"\nEmpresa: {licence.CustomerCompany}";
                details += $"\nEmail: {licence.CustomerEmail}";
                // The starting date is converted with ToLocalTime before being printed as
                // day/month/year.
                details += $"\nVálida desde: {licence.StartingDate.ToLocalTime():dd/MM/yyyy}";
                // A licence without an expiration date prints "sin vencimiento" and never calls
                // GetHumanizedTimeLeft.
                details += licence.ExpirationDate is null
                    ? "\nVencimiento: sin vencimiento"
                    : $"\nVencimiento: {licence.ExpirationDate.Value.ToLocalTime():dd/MM/yyyy} (en {GetHumanizedTimeLeft(licence)})";
            }

            // The device code is added for every status, so the user can report it even when the
            // licence is missing or invalid.
            details += $"\nCódigo de dispositivo: {licence.DeviceId}";
            return details;
        }

        /// <summary>
        /// Time until the expiration date, in days at most, e.g. "15 días"; empty when the licence
        /// never expires.
        /// </summary>
        public static string GetHumanizedTimeLeft(VelvelioLicence licence)
        {
            if (licence.ExpirationDate is null)
            {
                return "";
            }

            // The subtraction uses DateTime.UtcNow, so ExpirationDate is treated as UTC. A date
            // already in the past gives a negative span.
            var timeLeft = licence.ExpirationDate.Value.Subtract(DateTime.UtcNow);
            // precision 1 keeps only the largest unit, and maxUnit Day stops it from rounding up
            // to weeks or months. For example, 45 days and 6 hours prints as "45 días", and 2 days
            // and 5 hours as "2 días".
            return timeLeft.Humanize(precision: 1, maxUnit: TimeUnit.Day, minUnit: TimeUnit.Minute);
        }

        /// <summary>
        /// The three format, signature and decryption failures share one text that shows both the
        /// enum name and its number. Any status not listed, such as NotInitialized, falls through
        /// to the generic error text.
        /// </summary>
        private static string GetStatusText(VelvelioLicence licence) => licence.Status switch
        {
            VelvelioLicenceStatus.Ok => "Válida",
            VelvelioLicenceStatus.Missing => "Sin licencia",
            VelvelioLicenceStatus.InvalidFileOrMissing => "Archivo de licencia no encontrado",
            VelvelioLicenceStatus.Expired => "Expirada",
            VelvelioLicenceStatus.NotYetValid => "Todavía no vigente",
            VelvelioLicenceStatus.DeviceMismatch => "No corresponde a este dispositivo",
            VelvelioLicenceStatus.InvalidFormat or VelvelioLicenceStatus.InvalidSignature or VelvelioLicenceStatus.DecryptionFailed
                => $"Inválida (código de error: {licence.Status} ({(int)licence.Status}))",
            _ => "Error al comprobar la licencia",
        };
    }
}
