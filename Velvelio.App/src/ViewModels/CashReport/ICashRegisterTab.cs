/*
 * Callbacks a cash register tab receives as it gains or loses selection.
 */
namespace Velvelio.App.ViewModels.CashReport
{
    public interface ICashRegisterTab
    {
        void OnTabSelected();
        void OnTabDeselected();
    }
}
