/*
 * Event data carrying the DebtViewModel an invalidation event refers to. The constructor stores it
 * exactly as given.
 */
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using System;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class DebtInvalidationEventArgs : EventArgs
    {
        public DebtViewModel Debt { get; }

        public DebtInvalidationEventArgs(DebtViewModel debt)
        {
            Debt = debt;
        }
    }
}
