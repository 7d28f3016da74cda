/*
 * Callbacks a cash register filter receives when it is selected or deselected.
 */
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.CashReport
{
    public interface ICashRegisterFilter
    {
        void OnFilterSelected();
        void OnFilterDeselected();
    }
}
