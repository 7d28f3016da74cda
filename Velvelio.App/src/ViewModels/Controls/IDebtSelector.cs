/*
 * Contract for picking one debt from a list, with commands to select a debt or clear the current
 * choice.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Controls
{
    public interface IDebtSelector
    {
        IRelayCommand ClearDebtCommand { get; }
        IRelayCommand<DebtViewModel?> SelectDebtCommand { get; }
        DebtViewModel? Debt { get; set; }
        IEnumerable<DebtViewModel> DebtsList { get; }
    }
}
