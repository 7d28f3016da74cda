/*
 * Holds a user's interface preferences as plain settable values, with no database mapping in this
 * class. These include the last ids used for a few choices and a set of pinned product ids.
 */
using System.Collections.Generic;

namespace Velvelio.App.Models
{
    public class UserPrefs
    {
        public bool PinDebtPayment { get; set; } = false;
        public long? LastUsedOperationKindId { get; set; } = null;
        public long? LastUsedCompetenceId { get; set; } = null;
        public long? LastUsedDepositDestinationAccountId { get; set; } = null;

        /// <summary>
        /// A HashSet means pinning the same product id twice keeps only one entry.
        /// </summary>
        public HashSet<long> PinnedProducts { get; set; } = new HashSet<long>();
    }
}
