/*
 * Shared deposit list for payments: payments report the deposits they select or deselect, and
 * listen for list changes or invalidation requests.
 */
using System;
using System.Collections.Generic;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.NewSale.Payments
{
    public interface IDepositsListContext
    {
        event EventHandler? DepositsListChanged;
        event EventHandler<DepositInvalidationEventArgs>? DepositInvalidationRequested;

        IReadOnlyList<DepositViewModel> DepositsList { get; }

        void DepositSelected(DepositViewModel deposit);
        void DepositDeselected(DepositViewModel deposit);
    }
}
