/*
 * Summary over every cash register, each covered from its last closure's end, or with no start
 * when never closed, up to now. Refresh builds one period per register and sums their next-opening
 * cash amounts as the starting cash. It then runs the shared refresh, whose final Tick shows the
 * latest ending date.
 */
using FontAwesome.Sharp;
using Humanizer;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport
{
	public class CashRegistersOverviewViewModel : BaseDetailsViewModel,
		IRecipient<EntityChangedMessage<CashClosure>>
	{
		public override IconChar Icon => IconChar.Star;

		public override bool CanRefresh => true;

		public override string ResumeHeaderSubtitlePrinting => string.Empty;

		public override void OnNavigatedTo(NavigationEvent e)
		{
			Refresh();
		}

		public override void Tick()
		{
			// Max throws on an empty sequence, so nothing is shown until Refresh has built at
			// least one period.
			if (!Periods.Any())
				return;
			var date = Periods.Max(p => p.EndingDate);
			ResumeHeaderSubtitle = "Mostrando todas las cajas abiertas hasta " +
				date.Humanize(false);
		}

		public override string PartialReportWarningText { get; } = "REPORTE PARCIAL: CAJAS SIN CERRAR";

		protected override void Refresh()
		{
			Title = "Resumen de cajas";
			ResumeHeaderTitle = "Resumen General";

			var periods = new List<CashRegisterPeriod>();
			// Every register gets a period; with no registers Periods is empty and Tick leaves the
			// subtitle unchanged.
			foreach (CashRegister cashRegister in Model<CashRegister>.All()) {
				periods.Add(new CashRegisterPeriod(cashRegister,
					cashRegister.LastCashClosure?.EndingDate, DateTime.Now));
			}

			Periods = periods;
			// Example: registers with next-opening amounts 200 and 150 plus one never closed give
			// a starting cash of 350.
			StartingCashAmount = periods.Sum(p => p.CashRegister.LastCashClosure == null ? decimal.Zero
				: p.CashRegister.LastCashClosure.NextOpeningCashAmount);

			base.Refresh();
		}
	}
}
