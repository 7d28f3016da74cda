/*
 * Live report for one cash register, covering everything since its last closure up to now.
 * OnNavigatedTo takes the register from the navigation argument or the current one, and cancels
 * navigation with a warning when neither exists. Each Refresh reloads the register, rebuilds the
 * single period and the included movement ids, and runs the shared refresh. It then keeps or drops
 * the closing tab depending on whether closing is still allowed.
 */
using FontAwesome.Sharp;
using Humanizer;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.CashReport.Closure;
using Velvelio.App.ViewModels.CashReport.Sales;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport
{
	public class CashRegisterDetailsViewModel : BaseDetailsViewModel
	{
		/// <summary>
		/// Created lazily by ShowCashClosureTab and reused until a refresh finds that closing is no
		/// longer allowed.
		/// </summary>
		CashCloseTabViewModel cashClosureTabViewModel;

		public override string PartialReportWarningText { get; } = "REPORTE PARCIAL: CAJA SIN CERRAR";

		public CashRegister CashRegister { get; private set; }

		public override bool CanRefresh => true;

		bool canCloseCashRegister;
		public override bool CanCloseCashRegister
		{
			get => canCloseCashRegister;
			protected set
			{
				// The command's can-execute reads this value, so it is notified on every
				// assignment, changed or not.
				SetProperty(ref canCloseCashRegister, value);
				ShowCashClosureTabCommand.NotifyCanExecuteChanged();
			}
		}

		public CashRegisterDetailsViewModel()
		{
			// Replaces the base command, which can never execute, with one that opens the closing
			// tab while closing is allowed.
			ShowCashClosureTabCommand = new RelayCommand(
				ShowCashClosureTab, () => CanCloseCashRegister);
		}

		public override bool IsShowingCashClosureTab => cashClosureTabViewModel != null
			&& CurrentTab == cashClosureTabViewModel;

		public IList<long> IncludedMovementsIds { get; internal set; } = new List<long>();

		public override void OnNavigatedTo(NavigationEvent e)
		{
			var cashRegister = e.Argument as CashRegister ?? CashRegister.GetCurrent();
			if (cashRegister == null) {
				Ioc.Default.GetRequiredService<IDialogService>().ShowWarning(
					"No tienes ninguna caja asignada para este puesto. Pídele al administrador del " +
					"sistema que te asigne una caja registradora desde el menu de Configuración.",
					"No tienes ninguna caja asignada.");
				e.PreventNavigation();
				return;
			}
			CashRegister = cashRegister;
			Refresh();
		}

		public CashRegisterPeriod Period => Periods.FirstOrDefault();

		public override void Tick()
		{
			var period = Period;
			if (period == null) {
				ResumeHeaderSubtitle = "";
				ResumeHeaderSubtitleTooltip = "";
				return;
			}
			// Humanize gives relative text for the header, while the tooltip holds the exact
			// dates; a null starting date means the period has no start, so only its end is shown.
			ResumeHeaderSubtitle = period.StartingDate != null ?
				"Mostrando desde " + period.StartingDate.Value.Humanize(false) + " hasta " + period.EndingDate.Humanize(false) :
				"Mostrando hasta " + period.EndingDate.Humanize(false);
			ResumeHeaderSubtitleTooltip = period.StartingDate == null ? $"Hasta {period.EndingDate:dd/MM/yyyy HH:mm}"
				: $"Desde {period.StartingDate:dd/MM/yyyy HH:mm}\nHasta {period.EndingDate:dd/MM/yyyy HH:mm}";
		}

		protected override void Refresh()
		{
			// The register is reloaded by id on each refresh so that its name and last closure are
			// current; a deleted register throws.
			CashRegister = Model<CashRegister>.Find(CashRegister.Id) ??
				throw new VelvelioException("La caja registradora fue eliminada mientras se mostraba el " +
					"reporte.");

			Title = CashRegister.Name;

			DateTime? startingDate = null;
			var lastClosure = CashRegister.LastCashClosure;
			// With a previous closure, the report starts where that closure ended and opens with
			// its next-opening cash amount.
			if (lastClosure != null) {
				StartingCashAmount = lastClosure.NextOpeningCashAmount;
				PreviousCashClosure = new CashClosureViewModel(lastClosure);
				startingDate = lastClosure.EndingDate;
			}
			var period = new CashRegisterPeriod(CashRegister, startingDate, DateTime.Now);
			Periods = new List<CashRegisterPeriod> { period };
			ResumeHeaderTitle = "Resumen de " + CashRegister.Name;
			// Recomputed from the new period on every refresh.
			IncludedMovementsIds = CashClosureBuilder.GetIncludedMovementsIds(period);

			base.Refresh();

			// The closing tab is discarded once closing is not allowed, for example after a
			// closure exists; otherwise an existing tab is refreshed.
			if (!CanCloseCashRegister) {
				cashClosureTabViewModel = null;
			} else {
				cashClosureTabViewModel?.Refresh();
			}

			// With no data at all, the page falls back to the empty tab.
			if (!Context.HasAnyData) {
				CurrentTab = EmptyTab;
			}
		}

		void ShowCashClosureTab()
		{
			if (cashClosureTabViewModel == null) {
				cashClosureTabViewModel = new CashCloseTabViewModel(this);
			}
			CurrentTab = cashClosureTabViewModel;
		}
	}
}
