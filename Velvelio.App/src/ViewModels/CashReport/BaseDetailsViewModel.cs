/*
 * Shared base for the cash report pages. A subclass sets Periods, StartingCashAmount and
 * CashClosure, then calls Refresh. Refresh reloads the shared data context, recomputes the cash
 * totals, decides which filters and the close action are offered, rebuilds the sales subtitle and
 * finally calls the subclass Tick to redraw its header text. Tabs and filters are swapped through
 * setters that deselect the old one before selecting the new one. The instance registers with the
 * weak messenger when constructed, so a newly created closure for one of its registers resets the
 * tab and refreshes the page.
 */
using FontAwesome.Sharp;
using Humanizer;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.CashReport.Closure;
using Velvelio.App.ViewModels.CashReport.Data;
using Velvelio.App.ViewModels.CashReport.Sales;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.ViewModels.CashReport
{
	public abstract class BaseDetailsViewModel : ObservableObject,
		INavigationPage,
		IRecipient<EntityChangedMessage<CashClosure>>
	{
		public abstract void Tick();

		public abstract void OnNavigatedTo(NavigationEvent e);

		public virtual IconChar Icon => IconChar.CashRegister;

		private string title = string.Empty;

		public string Title
		{
			get => title;
			protected set => SetProperty(ref title, value);
		}

		/// <summary>
		/// Reads and writes the data context's Periods, so the periods a subclass assigns are held
		/// by the same object that Context.Refresh reloads.
		/// </summary>
		public IReadOnlyList<CashRegisterPeriod> Periods
		{
			get => Context.Periods;
			protected set => Context.Periods = value;
		}

		public virtual bool ShowCashClosureInfo => false;

		public virtual bool CanRefresh => false;

		public CashClosureViewModel CashClosure { get; protected set; }

		/// <summary>
		/// Placeholder tab for the nothing-selected state; CurrentTabIsEmpty compares the current
		/// tab by reference against this one instance.
		/// </summary>
		public ICashRegisterTab EmptyTab { get; } =
			new EmptyTabViewModel();

		public bool CurrentTabIsEmpty => currentTab == EmptyTab;

		ICashRegisterTab currentTab;

		public ICashRegisterTab CurrentTab
		{
			get => currentTab;
			set
			{
				var oldValue = currentTab;
				// SetProperty returns false when the same tab is assigned again, so no
				// deselect/select pair fires; otherwise the old tab is deselected before the new
				// one is selected.
				if (SetProperty(ref currentTab, value)) {
					oldValue?.OnTabDeselected();
					// OnTabSelected is called on the new value without a null check, so callers
					// must not assign null; SelectTab filters null out before reaching this
					// setter.
					CurrentTab.OnTabSelected();
					// Both properties are computed from the current tab and have no setters that
					// raise notifications, so they are announced here.
					OnPropertyChanged(nameof(IsShowingCashClosureTab));
					OnPropertyChanged(nameof(CurrentTabIsEmpty));
				}
			}
		}

		string resumeHeaderTitle = string.Empty;

		public string ResumeHeaderTitle
		{
			get => resumeHeaderTitle;
			protected set => SetProperty(ref resumeHeaderTitle, value);
		}

		string resumeHeaderSubtitle = string.Empty;

		public string ResumeHeaderSubtitle
		{
			get => resumeHeaderSubtitle;
			protected set => SetProperty(ref resumeHeaderSubtitle, value);
		}

		string resumeHeaderSubtitleTooltip;

		public string ResumeHeaderSubtitleTooltip
		{
			get => resumeHeaderSubtitleTooltip;
			protected set => SetProperty(ref resumeHeaderSubtitleTooltip, value);
		}

		public virtual string ResumeHeaderSubtitlePrinting => ResumeHeaderSubtitleTooltip;

		ICashRegisterFilter currentFilter;

		public ICashRegisterFilter CurrentFilter
		{
			get => currentFilter;
			private set
			{
				var oldValue = currentFilter;
				// As with tabs, the old filter is deselected first and the new value must not be
				// null; SelectFilterCommand throws ArgumentNullException instead of passing null.
				if (SetProperty(ref currentFilter, value)) {
					oldValue?.OnFilterDeselected();
					value.OnFilterSelected();
					OnPropertyChanged(nameof(IsShowingPaymentsFilter));
					OnPropertyChanged(nameof(IsShowingProductsFilter));
				}
			}
		}

		decimal startingCashAmount;

		public decimal StartingCashAmount
		{
			get => startingCashAmount;
			protected set => SetProperty(ref startingCashAmount, value);
		}

		decimal totalCashAmount;

		public decimal TotalCashAmount
		{
			get => totalCashAmount;
			protected set => SetProperty(ref totalCashAmount, value);
		}

		decimal salesCashAmount;

		public decimal SalesCashAmount
		{
			get => salesCashAmount;
			protected set => SetProperty(ref salesCashAmount, value);
		}

		public virtual string CashTotalLabel { get; } = "Total en efectivo";

		decimal otherCashAmount;

		public decimal OtherCashAmount
		{
			get => otherCashAmount;
			protected set => SetProperty(ref otherCashAmount, value);
		}

		decimal diferencesCashAmount;

		public decimal DifferencesCashAmount
		{
			get => diferencesCashAmount;
			protected set
			{
				// HasCashDifferences is derived from this amount, so it is announced only when the
				// amount actually changes.
				if (SetProperty(ref diferencesCashAmount, value)) {
					OnPropertyChanged(nameof(HasCashDifferences));
				}
			}
		}

		public bool HasCashDifferences => DifferencesCashAmount != decimal.Zero;

		decimal amendedCashAmount;

		public decimal AmendedCashAmount
		{
			get => amendedCashAmount;
			protected set
			{
				if (SetProperty(ref amendedCashAmount, value)) {
					OnPropertyChanged(nameof(HasAmendedCash));
				}
			}
		}

		public bool HasAmendedCash => AmendedCashAmount != decimal.Zero;

		int salesCount;

		public int SalesCount
		{
			get => salesCount;
			protected set => SetProperty(ref salesCount, value);
		}

		public IRelayCommand<ICashRegisterTab> SelectOptionCommand { get; }

		public IRelayCommand<ICashRegisterFilter> SelectFilterCommand { get; }

		public IRelayCommand RefreshCommand { get; }

		/// <summary>
		/// The default command can never execute; a subclass that supports closing replaces it.
		/// </summary>
		public virtual IRelayCommand ShowCashClosureTabCommand { get; protected set; } =
			new RelayCommand(() => { /* Nothing to do */ }, () => false);

		public PaymentsFilterViewModel PaymentsFilterViewModel { get; }

		public SuppliersFilterViewModel ProductsFilterViewModel { get; }

		public CashClosureViewModel PreviousCashClosure { get; protected set; }

		public OtherMovementsFilterViewModel OtherMovementsFilterViewModel { get; }

		public virtual bool CanCloseCashRegister { get; protected set; }

		public bool ShowSalesFilter { get; protected set; }

		public bool ShowOtherMovementsFilter { get; protected set; }

		public bool IsShowingPaymentsFilter
		{
			get => CurrentFilter == PaymentsFilterViewModel;
			set
			{
				if (value != IsShowingPaymentsFilter) {
					CurrentFilter = PaymentsFilterViewModel;
					OnPropertyChanged(nameof(IsShowingPaymentsFilter));
					OnPropertyChanged(nameof(IsShowingProductsFilter));
				}
			}
		}

		public bool IsShowingProductsFilter
		{
			get => CurrentFilter == ProductsFilterViewModel;
			set
			{
				if (value != IsShowingProductsFilter) {
					CurrentFilter = ProductsFilterViewModel;
					OnPropertyChanged(nameof(IsShowingProductsFilter));
					OnPropertyChanged(nameof(IsShowingPaymentsFilter));
				}
			}
		}

		public virtual bool IsShowingCashClosureTab => false;

		internal Data.CashReportDataContext Context { get; }

		public BaseDetailsViewModel()
		{
			// The fields are set directly rather than through the setters, so the initial empty
			// tab and products filter receive no OnTabSelected or OnFilterSelected call.
			currentTab = EmptyTab;
			// Context exists before the filter view models are built, and each filter is handed
			// this instance.
			Context = new Data.CashReportDataContext();
			SelectOptionCommand = new RelayCommand<ICashRegisterTab>(SelectTab);
			RefreshCommand = new RelayCommand(Refresh);
			PaymentsFilterViewModel = new PaymentsFilterViewModel(this);
			ProductsFilterViewModel = new SuppliersFilterViewModel(this);
			OtherMovementsFilterViewModel = new OtherMovementsFilterViewModel(this);
			SelectFilterCommand = new RelayCommand<ICashRegisterFilter>(filter =>
				CurrentFilter = filter ?? throw new ArgumentNullException(nameof(filter)));
			currentFilter = ProductsFilterViewModel;
			// RegisterAll subscribes every IRecipient interface the runtime type implements and
			// holds only a weak reference, so the messenger does not keep the page alive.
			WeakReferenceMessenger.Default.RegisterAll(this);
		}

		private void SelectTab(ICashRegisterTab option)
		{
			if (option == null) {
				return;
			}
			CurrentTab = option;
		}

		public virtual bool ShowPrintReportButton { get; protected set; }

		public virtual string PartialReportWarningText { get; } = "";

		private void UpdateCashSummary()
		{
			// Sales cash is the sum of the totals of the cash payment groups.
			SalesCashAmount = Context.PaymentGroups
				.Where(a => a.Type == PaymentGroupType.Cash)
				.Sum(a => a.Total);

			var ammendmentGroup = Context.PaymentGroups
				.FirstOrDefault(a => a.Type == PaymentGroupType.Ammendment);
			// Amended cash adds cash payments from the amendment payment group and cash-account
			// movements from the amendment movement group; each part is zero when its group is
			// absent.
			decimal ammendedPayments = ammendmentGroup?.GetPayments(p =>
					p.Type == SalePaymentType.Cash)
				.Sum(a => a.Amount)
				?? decimal.Zero;

			var ammendmentMovementGroup = Context.OtherMovementsGroups
				.FirstOrDefault(a => a.Type == OtherMovementsGroupType.Ammendment);
			decimal ammendedMovements = ammendmentMovementGroup?.GetMovements(m =>
					m.Account.Type == AccountType.CashAccount)
				.Sum(a => a.Amount)
				?? decimal.Zero;

			AmendedCashAmount = ammendedPayments + ammendedMovements;

			// The difference must be set before OtherCashAmount, which subtracts it; with no
			// closure it is zero.
			DifferencesCashAmount = CashClosure == null
				? decimal.Zero : CashClosure.DifferenceCashAmount;

			OtherCashAmount = Context.OtherMovementsGroups
				.Where(a => a.Type != OtherMovementsGroupType.Ammendment)
				.Sum(a => a.Total) - DifferencesCashAmount;

			// Example: start 500, sales 300, non-amendment movements 100, amended 10 and
			// difference -20 give other 120, then total 500+300+120+10-20 = 910, so the difference
			// cancels out of the total.
			TotalCashAmount = StartingCashAmount + SalesCashAmount +
				OtherCashAmount + AmendedCashAmount + DifferencesCashAmount;
		}

		/// <summary>
		/// Subclasses must set Periods, StartingCashAmount and CashClosure before calling this,
		/// because the summary reads them right after the context reloads.
		/// </summary>
		protected virtual void Refresh()
		{
			Context.Refresh();

			UpdateCashSummary();
			// A filter is offered when its option list is non-empty after the reload; closing is
			// offered only when there were sales or other movements and no existing closure is
			// shown.
			ShowSalesFilter = PaymentsFilterViewModel.OptionsList.Count > 0;
			ShowOtherMovementsFilter = OtherMovementsFilterViewModel.OptionsList.Count > 0;
			CanCloseCashRegister = (ShowSalesFilter || ShowOtherMovementsFilter) &&
				CashClosure == null;

			// These are plain auto-properties, so their change notifications are raised by hand.
			OnPropertyChanged(nameof(ShowSalesFilter));
			OnPropertyChanged(nameof(ShowOtherMovementsFilter));
			OnPropertyChanged(nameof(CanCloseCashRegister));

			// The current tab gets OnTabSelected again after the reload, without a preceding
			// deselect.
			CurrentTab.OnTabSelected();
			SalesCount = Context.Sales.Count;
			// Example: 0 sales gives the "none" text, 1 gives the singular text, and 3 gives "Se
			// hicieron 3 trámites en este período".
			SalesFilterSubtitle = SalesCount == 0
				? "No se hizo ningun trámite en este período"
				: SalesCount == 1
					? "Se hizo un trámite en este período"
					: $"Se hicieron {SalesCount} trámites en este período";
			OnPropertyChanged(nameof(SalesFilterSubtitle));
			ShowPrintReportButton = ShowSalesFilter || ShowOtherMovementsFilter;
			OnPropertyChanged(nameof(ShowPrintReportButton));
			// Tick runs last, so subclass header text sees the new periods and totals.
			Tick();
		}

		public virtual void Receive(EntityChangedMessage<CashClosure> message)
		{
			// Only created closures matter; the first period whose register id matches resets the
			// tab to empty and refreshes once, then the loop stops.
			if (Periods != null && message.ChangeType == EntityChangeType.Created) {
				foreach (var closure in Periods) {
					if (message.Entity.CashRegisterId == closure.CashRegister.Id) {
						CurrentTab = EmptyTab;
						Refresh();
						break;
					}
				}
			}
		}

		public string SalesFilterSubtitle { get; protected set; } = "";

		public IList<MovementViewModel> OtherMovementsList
		{
			get
			{
				// Each read selects the first other-movements group as a side effect and returns
				// its lines; only that group is used, and with no groups a new empty list is
				// returned.
				var groups = OtherMovementsFilterViewModel.OptionsList;
				if (groups.Count > 0) {
					groups[0].OnTabSelected();
					return groups[0].LinesList;
				} else {
					return new List<MovementViewModel>();
				}
			}
		}
	}
}
