/*
 * Charts the running balance of one account and shows the transaction behind a chosen point.
 * OnNavigatedTo lists the non-client accounts the user is not locked out of and prefers a cash
 * account. Each real change of SelectedAccount calls Refresh, which clears the selection and
 * rebuilds Points through GetPoints. GetPoints reads at most MaxPoints movements newest first,
 * with a running sum computed by the database, then adds a zero-balance starting point when the
 * cap was not reached and returns them oldest first. Setting SelectedPointIndex resolves that
 * point's transaction through a per-instance cache and highlights its movement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Details;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using SqlKata;
using SqlKata.Execution;

namespace Velvelio.App.ViewModels.Stats;

public class StatsAccountBalanceViewModel : ObservableObject, INavigationPage
{
    public string Title => "Saldo de cuentas";

    public IconChar Icon => IconChar.ChartBar;

    private AccountViewModel selectedAccount;
    public AccountViewModel SelectedAccount
    {
        get => selectedAccount;
        set
        {
            // A null value is ignored, so the selection cannot be cleared through this setter;
            // Refresh runs only when SetProperty reports an actual change.
            if (value != null && SetProperty(ref selectedAccount, value))
            {
                Refresh();
            }
        }
    }

    public IList<AccountViewModel> AccountList { get; protected set; } = new List<AccountViewModel>();
    
    public int MaxPoints { get; set; } = 3000;

    private IList<Point> points = new List<Point>();
    public IList<Point> Points {
        get => points;
        protected set {
            SetProperty(ref points, value);
        }
    }

    private int selectedPointIndex = -1;
    public int SelectedPointIndex {
        get => selectedPointIndex;
        set {
            if (SetProperty(ref selectedPointIndex, value))
            {
                UpdateTransactionDetails();
            }
        }
    }

    private TransactionViewModel selectedTransaction;
    public TransactionViewModel SelectedTransaction {
        get => selectedTransaction;
        protected set {
            SetProperty(ref selectedTransaction, value);
        }
    }

    public MovementViewModel selectedMovement;
    public MovementViewModel SelectedMovement {
        get => selectedMovement;
        protected set {
            SetProperty(ref selectedMovement, value);
        }
    }

    public Point selectedPoint;
    public Point SelectedPoint {
        get => selectedPoint;
        protected set {
            if (SetProperty(ref selectedPoint, value))
            {
                OnPropertyChanged(nameof(SelectedPointIsAccountCreation));
            }
        }
    }

    public bool SelectedPointIsAccountCreation => SelectedPoint?.IsAccountCreation ?? false;

    public IRelayCommand OpenCurrentPointCommand { get; set; }

    /// <summary>
    /// Every instance returns this same list when there is nothing to show, so callers of GetPoints
    /// must not add to the result.
    /// </summary>
    static readonly List<Point> emptyList = new ();
    /// <summary>
    /// Keyed by transaction id and never cleared here, so each transaction is loaded from the
    /// database once per view model instance, even across account changes.
    /// </summary>
    private readonly Dictionary<long, TransactionViewModel> transactionsCache = new Dictionary<long, TransactionViewModel>();

    private readonly INavigationService navigationService;

    public StatsAccountBalanceViewModel(
        INavigationService navigationService
    ) {
        this.navigationService = navigationService;

        OpenCurrentPointCommand = new RelayCommand(OpenCurrentPoint);
    }

    private void OpenCurrentPoint()
    {
        if(SelectedTransaction != null)
        {
            navigationService.Navigate<TransactionDetailsViewModel>(
                SelectedTransaction.Model,
                NavigationRoutingMode.NewTab
            );
        }
    }

    public void OnNavigatedTo(NavigationEvent e)
    {

        // Client debt and deposit accounts are excluded in SQL; the permission check then runs in
        // memory per account and drops only Locked ones.
        AccountList = Model<Account>
            .NewQuery()
                .WhereNot("Type", AccountType.ClientDebtAccount)
                .WhereNot("Type", AccountType.ClientDepositAccount)
                .Get()
                .Select(a => new AccountViewModel(a))
                .Where(a => Services.Auth.User().GetPermissionLevel(a.Model.Id) switch {
                    AccountPermissionLevel.Locked => false,
                    _ => true
                })
                .ToList();

        SelectedAccount = AccountList.FirstOrDefault(vm => vm.Model.Type == AccountType.CashAccount) ?? AccountList.FirstOrDefault();

        // Needed when the setter did not refresh: either the same account was selected again or
        // the list is empty, which yields an empty chart.
        Refresh();
    }

    protected void Refresh()
    {
        SelectedTransaction = null;
        SelectedMovement = null;
        SelectedPoint = null;
        Points = GetPoints();
    }

    protected IList<Point> GetPoints()
    {
        if (SelectedAccount == null) return emptyList;

        // Joins movements to their transactions for the selected account. The window SUM runs over
        // all matching rows in ascending date order and is evaluated before ORDER BY DESC and
        // LIMIT, so the newest MaxPoints rows keep balances that include older movements; under
        // the default frame, rows sharing a date get the same running value. Aliases match Point's
        // property names, which is how Get<Point> fills them; table names are nameof plus "s",
        // e.g. Movements.
        var movements = DB.Connection()
            .Query(nameof(Movement)+"s")
                .Join(nameof(Transaction)+"s", $"{nameof(Transaction)}s.Id", $"{nameof(Movement)}s.{nameof(Transaction)}Id")
                .Select($"{nameof(Transaction)}s.TransactionDate as Date")
                .Select($"{nameof(Movement)}s.Id as MovementId")
                .Select($"{nameof(Movement)}s.Amount as Amount")
                .Select($"{nameof(Transaction)}s.Id as TransactionId")
                .SelectRaw($"SUM({nameof(Movement)}s.Amount) OVER (ORDER BY {nameof(Transaction)}s.TransactionDate) as {nameof(Point.RunningSum)}")
                .Where($"{nameof(Movement)}s.{nameof(Account)}Id", "=", SelectedAccount.Model.Id)
                .Take(MaxPoints)
                .OrderByDesc($"{nameof(Transaction)}s.TransactionDate")
            .Get<Point>()
            .ToList();

        // Add creation datetime of Account as offset point of the balance
        if (movements.Count == 0)
        {
            return emptyList;
        }
            
        // Fewer rows than MaxPoints means the whole history was read, so the balance really starts
        // at zero; at exactly MaxPoints older movements may be cut off and a zero start would be
        // wrong. E.g. with the cap of 3000 and 120 rows, a 121st point is added.
        if(movements.Count != MaxPoints)
        {
            var createDate = SelectedAccount.Model.CreatedAt;
            var firstDate = movements[^1].Date;
            // Takes the earlier date so the zero point never lies after a movement dated before
            // the account's CreatedAt.
            var firstDateAvailable = createDate < firstDate ? createDate : firstDate;
            
            // TransactionId stays 0, which UpdateTransactionDetails treats as a point without a
            // transaction and so clears the details.
            movements.Add(new Point() {
                Date = firstDateAvailable,
                Amount = 0,
                RunningSum = 0,
                IsAccountCreation = true
            });
        }

        movements.Reverse();

        return movements;
    }

    private void UpdateTransactionDetails()
    {
        if(SelectedPointIndex < 0 || Points.Count == 0)
        {
            SelectedPoint = null;
            SelectedTransaction = null;
            SelectedMovement = null;
            return;
        }

        SelectedPoint = Points[SelectedPointIndex];
        if(SelectedPoint.TransactionId <= 0)
        {
            SelectedTransaction = null;
            SelectedMovement = null;
            return;
        }

        if(!transactionsCache.TryGetValue(SelectedPoint.TransactionId, out var transactionViewModel))
        {
            var transaction = Model<Transaction>.Find(SelectedPoint.TransactionId);
            transactionViewModel = new TransactionViewModel(transaction);
            transactionsCache.Add(SelectedPoint.TransactionId, transactionViewModel);
        }

        SelectedTransaction = transactionViewModel;
        SelectedMovement = transactionViewModel.Movements.FirstOrDefault(m => m.Model.Id == SelectedPoint.MovementId);

        // Cached view models keep their flags, so every movement is rewritten to clear the
        // highlight left by an earlier selection.
        foreach(var movement in transactionViewModel.Movements)
        {
            movement.IsHighlighted = movement.Model.Id == SelectedMovement?.Model.Id;
        }
    }

    /// <summary>
    /// Filled by name from the balance query's aliases, except IsAccountCreation, which only the
    /// point added in GetPoints sets.
    /// </summary>
    public class Point
    {
        public long MovementId { get; set; }

        public long TransactionId { get; set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }

        public decimal RunningSum { get; set; }

        public bool IsAccountCreation { get; set; }
    }
}
