/*
 * Edit-mode form for a transaction: it takes an accounts list and notes, and can either load from
 * an existing Transaction or build a new one.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Hub
{
    public interface ITransactionEditMode
    {
        string? Notes { get; set; }
        void SetAccountsList(IEnumerable<AccountViewModel> accounts);

        Transaction CreateTransaction();
        void InitializeFromTransaction(Transaction transaction);
    }
}
