// Stand-in for the maker's licensing library (not available): it has no key to verify a licence
// with, so it accepts no licence file, ever.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Velvelio.Licencing
{
    public static class VelvelioLicenceService
    {
        /// <summary>
        /// This machine's id: a hash of its name, operating system and architecture, the same on
        /// every run.
        /// </summary>
        public static string GetDeviceId()
        {
            var facts = $"{Environment.MachineName}|{Environment.OSVersion.Platform}|{RuntimeInformation.OSArchitecture}";
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(facts.ToUpperInvariant()));
            return Convert.ToHexString(hash, 0, 8);
        }

        /// <summary>
        /// Reads the licence file at path. No file gives Missing, an unreadable one
        /// InvalidFileOrMissing, an empty one InvalidFormat; any other file InvalidSignature, since
        /// no signature can be verified here.
        /// </summary>
        public static VelvelioLicence LoadLicence(string path)
        {
            if (!File.Exists(path))
            {
                return Refuse(VelvelioLicenceStatus.Missing);
            }

            byte[] content;
            try
            {
                content = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return Refuse(VelvelioLicenceStatus.InvalidFileOrMissing);
            }

            return Refuse(content.Length == 0 ? VelvelioLicenceStatus.InvalidFormat : VelvelioLicenceStatus.InvalidSignature);
        }

        private static VelvelioLicence Refuse(VelvelioLicenceStatus status)
        {
            return new VelvelioLicence { Status = status, DeviceId = GetDeviceId() };
        }
    }
}
