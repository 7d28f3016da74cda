/*
 * Shared debt list for sale lines: lines report the debts they select or deselect, and listen for
 * list changes or invalidation requests.
 */
using System;
using System.Collections.Generic;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public interface IDebtsListContext
    {
        event EventHandler? DebtsListChanged;
        event EventHandler<DebtInvalidationEventArgs>? DebtInvalidationRequested;

        IReadOnlyList<DebtViewModel> DebtsList { get; }

        void DebtSelected(DebtViewModel debt);
        void DebtDeselected(DebtViewModel debt);
    }
}
