/*
 * Shows a finished cash closure. OnNavigatedTo wraps the CashClosure argument and throws for any
 * other argument. Refresh builds one period from the closure's start to end dates and takes the
 * starting cash from the closure before running the shared refresh.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.CashReport.Data;
using Velvelio.App.ViewModels.Entities;
using System;
using System.Collections.Generic;

namespace Velvelio.App.ViewModels.CashReport
{
	public class CashClosureDetailsViewModel : BaseDetailsViewModel
	{
		public override IconChar Icon => IconChar.PiggyBank;

		public override string CashTotalLabel { get; } = "Próxima apertura";

		public override string ResumeHeaderSubtitlePrinting => ResumeHeaderSubtitle;

		public override void OnNavigatedTo(NavigationEvent e)
		{
			var closure = e.Argument as CashClosure ??
				throw new Exception("CashClosureDetailsViewModel requires a CashClosure as argument");

			CashClosure = new CashClosureViewModel(closure);
			Refresh();
		}

		public override void Tick()
		{
			if (CashClosure == null) {
				ResumeHeaderSubtitle = "";
				return;
			}
			ResumeHeaderSubtitle = $"Desde {CashClosure.StartingDate:dd/MM/yyyy HH:mm}\n" +
				$"Hasta {CashClosure.EndingDate:dd/MM/yyyy HH:mm}";
		}

		protected override void Refresh()
		{
			StartingCashAmount = CashClosure.StartingCashAmount;
			var cashRegister = CashClosure.CashRegister;
			Title = "Cierre de " + cashRegister.Name;
			ResumeHeaderTitle = Title;

			Periods = new List<CashRegisterPeriod> {
				new CashRegisterPeriod(cashRegister, CashClosure.StartingDate, CashClosure.EndingDate)
			};
			// The DifferenceTransaction relation is loaded before base.Refresh, whose summary
			// reads the closure's difference amount.
			CashClosure.Model.Load("DifferenceTransaction");
			base.Refresh();
		}

		/// <summary>
		/// Closure-created messages are ignored, so this page never resets its tab because of them.
		/// </summary>
		public override void Receive(Messages.EntityChangedMessage<CashClosure> message) { }
	}
}
