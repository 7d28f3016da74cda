/*
 * Tab shown once a cash register has been closed: it holds the created CashClosure and offers one
 * command that opens that closure's details view, while selecting or leaving the tab does nothing.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;

namespace Velvelio.App.ViewModels.CashReport.Closure
{
    public class CashCloseSuccessTabViewModel : ICashRegisterTab
    {
        public IRelayCommand OpenCashClosureCommand { get; }
        public CashClosure CashClosure { get; set; }

        public CashCloseSuccessTabViewModel(CashClosure cashClosure)
        {
            CashClosure = cashClosure;

            OpenCashClosureCommand = new RelayCommand(OpenCashClosure);
        }

        private void OpenCashClosure()
        {
            // The navigation service is looked up in the default container on each run, and
            // GetRequiredService throws if none is registered.
            Ioc.Default.GetRequiredService<INavigationService>()
                .Navigate<CashClosureDetailsViewModel>(CashClosure);
        }

        public void OnTabSelected()
        {
        }

        public void OnTabDeselected()
        {
        }
    }
}
