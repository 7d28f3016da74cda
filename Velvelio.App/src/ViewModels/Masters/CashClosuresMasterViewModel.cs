/*
 * Lists cash closures, most recent ending date first, loading each closure's user, cash register
 * and workstation along with it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;

using Velvelio.App.Navigation;
using Velvelio.App.Services;


namespace Velvelio.App.ViewModels.Masters
{
    public class CashClosuresMasterViewModel: BaseMasterViewModel<CashClosure>
    {
        public CashClosuresMasterViewModel( IDialogService dialogService, INavigationService navigationService )
            : base( dialogService, navigationService )
        {
        }

        protected override void AddConstraintsForListing( ModelQuery<CashClosure> query )
        {
            // These constraints are added before the base class adds its own, so the base's
            // constraints come after this ordering.
            query
                .WithRelation( "User" )
                .WithRelation( "CashRegister" )
                .WithRelation( "Workstation" )
                .OrderByDesc( "CashClosures.EndingDate" );

            base.AddConstraintsForListing( query );
        }
    }
}
