/*
 * Contract for picking one deposit from a list, with commands to select a deposit or clear the
 * choice.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Controls
{
    public interface IDepositSelector
    {
        IRelayCommand ClearDepositCommand { get; }
        /// <summary>
        /// Nullable, so an implementation may offer no new-deposit command.
        /// </summary>
        IRelayCommand? NewDepositCommand { get; }
        IRelayCommand<DepositViewModel?> SelectDepositCommand { get; }
        DepositViewModel? Deposit { get; set; }

        IEnumerable<DepositViewModel> DepositsList { get; }
    }
}
