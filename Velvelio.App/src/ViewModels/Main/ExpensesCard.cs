/*
 * Builds a dashboard card that totals expense-account balances over the range chosen in
 * DateRangeFilter. Load runs on every change to the filter's selection and queries expense
 * accounts through the balance and latest-transaction-date scopes for that range. It then drops
 * zero balances, sorts by balance descending, folds anything beyond the ninth row into an "Otros"
 * row, assigns colours and commands, and raises notifications by hand. PrintExpenses renders the
 * current list to a PDF through the print service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FontAwesome.Sharp;
using Humanizer;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Printing.Documents;
using Velvelio.App.Services.Printing;
using Velvelio.App.ViewModels.Controls.Filters;
using Velvelio.App.ViewModels.Masters;
using Velvelio.App.ViewModels.Stats;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Main;


public class ExpensesCard : ObservableObject
{
	/// <summary>
	/// Represents one row of the card; a null AccountId marks the aggregated "Otros" row, which
	/// drives IsOthers and Icon.
	/// </summary>
	public class ExpenseInfo
	{
		public long? AccountId { get; set; }
		public string Name { get; set; } = string.Empty;
		public string Color { get; set; } = "";
		public decimal Amount { get; set; }
		public bool IsOthers => AccountId is null;
		public DateTime? LatestTransactionDate { get; set; }
		/// <summary>
		/// Passing false treats the date as local time when humanizing it; with no date the text is
		/// empty.
		/// </summary>
		public string InfoText => LatestTransactionDate?.Humanize(false) ?? "";
		public IconChar Icon => AccountId is not null ? IconChar.Wallet : IconChar.CircleChevronRight;
		public IRelayCommand? OpenDetailsCommand { get; set; }
	}

	private readonly INavigationService navigationService;
	private readonly IPrintService printer;

	public decimal Total { get; private set; }
	public IReadOnlyList<ExpenseInfo> ExpensesList { get; private set; } = new List<ExpenseInfo>();
	public string Title { get; private set; } = "Total en gastos";
	public string Subtitle { get; private set; } = "En los últimos 30 días";
	public DateRangeSimplePopupFilterViewModel DateRangeFilter { get; protected set; } = new DateRangeSimplePopupFilterViewModel();
    /// <summary>
    /// Caps the number of rows, including the "Otros" row.
    /// </summary>
    private readonly int itemsToShow = 10;

    public IRelayCommand OpenExpensesMasterCommand { get; private set; }
    public IRelayCommand ExpensesPerPeriodCommand { get; private set; }
    public IRelayCommand PrintExpensesCommand { get; private set; }

    public ExpensesCard(INavigationService navigationService, IPrintService printService)
    {
        printer = printService;
		this.navigationService = navigationService;
        PrintExpensesCommand = new RelayCommand(PrintExpenses);
        OpenExpensesMasterCommand = new RelayCommand(OpenExpensesMaster);
        ExpensesPerPeriodCommand = new RelayCommand(ExpensesPerPeriod);
        // Nothing calls Load here, so the list stays empty until a range is selected or Load is
        // called from outside.
        DateRangeFilter.SelectedItemChanged += DateRangeFilter_SelectedItemChanged;
	}

    private void PrintExpenses()
    {
        List<ExpenseInfo> data = ExpensesList.ToList();
        // With no range selected, the document falls back to DateTime.MinValue through now.
        ExpensesDocumentView ExpD = new ExpensesDocumentView(data, DateRangeFilter.SelectedItem?.Value.StartDate ?? DateTime.MinValue, DateRangeFilter.SelectedItem?.Value.EndDate ?? DateTime.Now);
        printer.Print(ExpD.GeneratePdf(), ExpD.GetFileName());
       
    }

    private void DateRangeFilter_SelectedItemChanged(object? sender, EventArgs e)
    {
		Load();
    }

    public void Load()
    {
        // With no range selected, the card keeps its previous data.
        if (DateRangeFilter.SelectedItem == null) return;

        DateRangeViewModel R = DateRangeFilter.SelectedItem.Value;
        // The zero-balance filter and the sort run in memory after Get, and negative balances pass
        // the filter and sort last.
        List<ExpenseInfo> Data = Account
			.Select("Accounts.*")
			.Where("Type", AccountType.ExpensesAccount)
			.WithScope(q => Account.BalanceBetweenDatesScope(q, R.StartDate, R.EndDate))
			.WithScope(q => Account.LatestTransactionDateScope(q, R.StartDate, R.EndDate))
			.Get()
			.Where(e => e.BalanceBetweenDates != decimal.Zero)
			.OrderByDescending(e => e.BalanceBetweenDates)
			.Select(x => new ExpenseInfo
			{
				AccountId = x.Id,
				Name = x.Name,
				Amount = x.BalanceBetweenDates,
                LatestTransactionDate = x.LatestTransactionDate,
            })
			.ToList();

		// Summed before grouping, so the total includes the rows later folded into "Otros".
		Total = Data.Sum(b => b.Amount);
			
		Subtitle = R.Description;

		// Hemos superado el máximo de elementos para
		// cumplir con el diseño, agrupemoslos
		if (Data.Count > itemsToShow)
		{
			// For example, with 14 accounts, range is 9, so the first 9 are kept and accounts 10
			// to 14 are summed into "Otros", giving 10 rows.
			int range = itemsToShow - 1;

			ExpenseInfo others = new()
			{
                Name = "Otros",
                Amount = Data.Skip(range).Sum(e => e.Amount),
				LatestTransactionDate = Data.Skip(range).Max(b => b.LatestTransactionDate),
			};

			// Toma los primeros 9, los elementos a partir del número 10
			//  se reemplazan por los "Otros".
			Data = Data.Take(range).ToList();
			// "Otros" is appended last with a null AccountId, which is how the loop below
			// recognizes it.
			Data.Add(others);
		}

		// Crear los comandos solo puede realizarse
		// en este lugar, al final del proceso, ya que "Otros"
		// requiere uno diferente.

		for (int i = 0; i < Data.Count; i++)
		{
			// Declared inside the loop, so each lambda captures its own row rather than the last
			// one.
			ExpenseInfo expense = Data[i];

			// El último siempre es 'Otros'
			if (expense.IsOthers)
			{
				expense.Color = SeriesColors.CoolGray;
                expense.OpenDetailsCommand = new RelayCommand(OpenExpensesMaster);
			}
			// Los valores deben tener un color único, agarrarlos de un listado
			// predefinido.
			else
			{
				// The colour index is the row's rank after sorting, so an account's colour can
				// change between loads.
				expense.Color = SeriesColors.GetColor(i);
                expense.OpenDetailsCommand = new RelayCommand(() => OpenExpensesAccount(expense));
			}
		}

		// The property setters do not notify, so the three notifications below are needed for the
		// view to update.
		ExpensesList = Data;

        OnPropertyChanged(nameof(Total));
        OnPropertyChanged(nameof(ExpensesList));
        OnPropertyChanged(nameof(Subtitle));
    }

    private void OpenExpensesMaster()
    {
		navigationService.Navigate<ExpensesMasterViewModel>();
    }

    private void OpenExpensesAccount(ExpenseInfo expense)
    {
        // The account is re-fetched by id at click time; if it no longer exists, no navigation
        // happens.
        Account? account = expense.AccountId is not null
            ? Account.Find(expense.AccountId.Value)
            : null;

        if (account is not null)
        {
			navigationService.Navigate<AccountTransactionsMasterViewModel>(account);
        }
    }

    private void ExpensesPerPeriod()
    {
		navigationService.Navigate<StatsExpensesPerPeriodViewModel>();
    }
}
