/*
 * Lists banks, hiding any bank whose account is hidden at write-only level by adding a NOT IN
 * condition on AccountId to the listing query.
 */
using System.Linq;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.Navigation;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Config {
    public class ConfigBanksViewModel : BaseMasterViewModel<Bank> {
        public ConfigBanksViewModel(IDialogService dialogService, INavigationService navigationService) : base(dialogService, navigationService) { }

        protected override void AddConstraintsForListing(ModelQuery<Bank> query) {
            query.WhereNotIn("AccountId", Account.GetHiddenAccounts(AccountPermissionLevel.WriteOnly).Select(a => a.Id).ToList());
        }
    }
}
