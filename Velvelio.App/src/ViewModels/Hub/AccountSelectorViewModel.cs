/*
 * Lets the user pick one account from those whose type is admitted, leaving out client debt and
 * client deposit accounts and any locked account. Refresh runs the query and fills Items, and it
 * selects the only entry on its own when just one remains. Setting SelectedItem validates it as
 * required, updates Image and InfoText, and stores the balance in AccountBalance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Velvelio.App.ViewModels.Hub
{
    public class AccountSelectorViewModel : ObservableValidator
    {
        private IList<AccountViewModel> items = new List<AccountViewModel>();
        /// <summary>
        /// The setter drops locked accounts, so Items holds none even when a caller assigns a list
        /// that contains them.
        /// </summary>
        public IList<AccountViewModel> Items { get => items; set => SetProperty(ref items, value.Where(i => i.PermissionLevel != AccountPermissionLevel.Locked).ToList()); }
        string infoText = "";
        public string InfoText { get => infoText; set => SetProperty(ref infoText, value); }
        public string DefaultImage { get; set; } = "/Resources/Ledger96.png";

        IList<AccountType> admitedAccountTypes = new List<AccountType>();
        public AccountSelectorViewModel(params AccountType[] accountTypes)
        {
            AdmittedAccountTypes = accountTypes;
        }

        [Required(ErrorMessage = "El campo es requerido")]
        public AccountViewModel? SelectedItem
        {
            get => selectedItem;
            set
            {
                // The third argument validates the new value against the Required rule on each
                // change, so clearing the selection reports an error at once. Image and InfoText
                // refresh only when the value actually changed.
                if (SetProperty(ref selectedItem, value, true))
                {
                    OnPropertyChanged(nameof(Image));
                    InfoText = GetInfoText(value);
                }   
            }
        }
        AccountViewModel? selectedItem;

        public Account? Model => SelectedItem?.Model;

        private string GetInfoText(Account? account)
        {
            if (account == null) return "";

            var balance = account.GetCurrentBalance();
            // The balance is stored before the hidden check, so AccountBalance is set even when
            // the text hides the amount. A null account returns early and leaves the previous
            // balance in place.
            AccountBalance = balance;

            if (account.IsBalanceHidden())
                return "El saldo de esta cuenta está oculto.";

            if (account.Type == AccountType.CashAccount)
                return $"Efectivo actual: {balance:C}";

            return $"Saldo actual: {balance:C}";
        }

        public decimal AccountBalance { get; private set; }

        public void Validate() => ValidateAllProperties();

        /// <summary>
        /// Falls back to DefaultImage when nothing is selected or the selected item gives no image.
        /// </summary>
        public string? Image => SelectedItem?.Image ?? DefaultImage;

        public IList<AccountType> AdmittedAccountTypes
        {
            get => admitedAccountTypes; set
            {
                admitedAccountTypes = value;

                // With exactly one admitted type, the placeholder image matches that type. With
                // none or several, DefaultImage keeps its current value.
                if (admitedAccountTypes.Count == 1)
                    DefaultImage = AccountViewModel.GetImage(admitedAccountTypes[0]);
            }
        }

        public void Refresh()
        {
            // The callback adds one OrWhere per admitted type inside the nested condition. For
            // admitted types A and B this reads (Type = A OR Type = B) AND the two excluded client
            // types. Results are sorted by Name and pass through the Items setter, which removes
            // locked accounts.
            Items = Account
                .NewQuery()
                .Where(q => { foreach (var accountType in AdmittedAccountTypes) q.OrWhere("Type", accountType); return q; })
                .WhereNot("Type", AccountType.ClientDebtAccount)
                .WhereNot("Type", AccountType.ClientDepositAccount)
                .OrderBy("Name").Get()
                .Select(a => new AccountViewModel(a))
                .ToList();

            // The count is taken after locked accounts are removed.
            if (Items.Count == 1)
                SelectedItem = Items[0];
        }
    }
}
