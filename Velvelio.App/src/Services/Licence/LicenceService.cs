using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.Licencing;

namespace Velvelio.App.Services.Licence
{
    /// <summary>
    /// Checks the installed licence file and installs new ones; the last result is cached.
    /// </summary>
    public class LicenceService
    {
        public string LicencePath { get; set; }
        public string PreviousLicencePath { get; set; }

        private VelvelioLicence licence = new() { Status = VelvelioLicenceStatus.NotInitialized };

        /// <summary>
        /// Reads and checks the installed licence again; true only when it is valid.
        /// </summary>
        public bool CheckLicence()
        {
            licence = VelvelioLicenceService.LoadLicence(LicencePath);
            return licence.Status == VelvelioLicenceStatus.Ok;
        }

        /// <summary>
        /// The result of the last check; NotInitialized before the first one.
        /// </summary>
        public VelvelioLicence GetLicence()
        {
            return licence;
        }

        /// <summary>
        /// Checks the file at path; only a valid one is installed, keeping the one it replaces as
        /// the previous licence. Any other result leaves the installed licence as it is.
        /// </summary>
        public VelvelioLicence LoadLicenceFromFile(string path)
        {
            var loaded = VelvelioLicenceService.LoadLicence(path);
            if (loaded.Status != VelvelioLicenceStatus.Ok)
            {
                return loaded;
            }

            if (File.Exists(LicencePath))
            {
                File.Copy(LicencePath, PreviousLicencePath, true);
            }
            File.Copy(path, LicencePath, true);

            licence = loaded;
            WeakReferenceMessenger.Default.Send(new LicenceLoadedMessage(licence));
            return licence;
        }

        public bool HasAnyPreviousLicence()
        {
            return File.Exists(PreviousLicencePath);
        }
    }
}
