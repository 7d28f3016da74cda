/*
 * Lists Expense records through the generic master view model, leaving out expenses tied to hidden
 * accounts.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using System.Linq;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigExpensesViewModel : BaseMasterViewModel<Expense>
    {
        protected override void AddConstraintsForListing(Database.Eloquent.ModelQuery<Expense> query)
        {
            // Excludes every expense whose AccountId belongs to an account hidden at write-only
            // permission, with the ids gathered when the listing is built.
            query.WhereNotIn("AccountId", Account.GetHiddenAccounts(AccountPermissionLevel.WriteOnly).Select(a => a.Id).ToList());
        }

        public ConfigExpensesViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService)
        {
        }
    }
}
