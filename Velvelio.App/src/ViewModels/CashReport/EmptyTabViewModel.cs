/*
 * Tab whose selection hooks do nothing, used as the nothing-selected placeholder.
 */
namespace Velvelio.App.ViewModels.CashReport
{
	public class EmptyTabViewModel : ICashRegisterTab
	{
		public void OnTabSelected() { }

		public void OnTabDeselected() { }
	}
}
