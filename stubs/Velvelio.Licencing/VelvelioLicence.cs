// Stand-in for the maker's licensing library (not available): the result of reading a licence.
using System;

namespace Velvelio.Licencing
{
    /// <summary>
    /// A licence as read and checked; the customer fields are only known for a licence that was read.
    /// </summary>
    public class VelvelioLicence
    {
        public VelvelioLicenceStatus Status { get; init; }
        public string DeviceId { get; init; }
        public string CustomerName { get; init; }
        public string CustomerEmail { get; init; }
        public string CustomerCompany { get; init; }
        public LicenceKind LicenceKind { get; init; }
        public DateTime StartingDate { get; init; }
        /// <summary>
        /// In UTC; null means the licence never expires.
        /// </summary>
        public DateTime? ExpirationDate { get; init; }
    }
}
