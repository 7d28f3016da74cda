/*
 * Wraps a cash register for display, tolerating a missing register in its dates and name. It
 * offers a command that navigates to the register's details page with the model as the parameter.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.CashReport;

namespace Velvelio.App.ViewModels.Entities
{
    public class CashRegisterViewModel : EntityViewModel<CashRegister>
    {
        public DateTime? CreatedAt => Model?.CreatedAt;
        public DateTime? UpdatedAt => Model?.UpdatedAt;

        /// <summary>
        /// A null model shows the unassigned label instead of a name.
        /// </summary>
        public string Name => Model is null ? "(Sin Asignar)" : Model.Name;

        public decimal CurrentBalanceAmount => Model.CashAccount.BalanceAmount;
        public bool CurrentBalanceAmountIsNegative => CurrentBalanceAmount < 0;

        public CashRegisterViewModel(CashRegister model) : base(model) { }

        public IRelayCommand OpenDetailsCommand => new RelayCommand(() => Ioc.Default.GetRequiredService<INavigationService>().Navigate<CashRegisterDetailsViewModel>(Model));
    }
}
