/*
 * Carries the deposit that a deposits-list context asks payment lines to let go of.
 */
using Velvelio.App.ViewModels.Entities;
using System;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public class DepositInvalidationEventArgs : EventArgs
    {
        public DepositViewModel Deposit { get; }

        public DepositInvalidationEventArgs(DepositViewModel deposit)
        {
            Deposit = deposit;
        }
    }
}
