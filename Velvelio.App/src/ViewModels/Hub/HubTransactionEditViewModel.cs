/*
 * Hosts the transaction-creation page, which switches between a simple two-account mode and an
 * advanced mode. Both modes are built once and kept, so switching keeps each one's input. Save
 * delegates to the current mode: a null result keeps the page open, and otherwise a notification
 * is sent and the page closes with true. Account choices load on navigation and reload on
 * account-change messages, and both modes receive the same list. When a Transaction is passed in,
 * both modes are prefilled and the mode is chosen by movement count.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FontAwesome.Sharp;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.Hub
{
  public class HubTransactionEditViewModel : ObservableObject, INavigationPage, IRecipient<EntityChangedMessage<Account>>
  {
    private readonly HubTransactionEditSimpleViewModel simpleMode;
    private readonly HubTransactionEditAdvancedViewModel advancedMode;

    private readonly INavigationService navigationService;

    private ITransactionEditMode currentMode;

    public string Title => "Crear transacción";
    public IconChar Icon => IconChar.ExchangeAlt;

    public string SaveButtonText => "Crear Transacción";

    public IRelayCommand SaveCommand { get; }
    public IRelayCommand CancelCommand { get; }

    public HubTransactionEditViewModel(INavigationService navigationService)
    {
      this.navigationService = navigationService;

      simpleMode = new HubTransactionEditSimpleViewModel();
      advancedMode = new HubTransactionEditAdvancedViewModel();

      currentMode = simpleMode;

      SaveCommand = new RelayCommand(Save);
      CancelCommand = new RelayCommand(Cancel);
    }

    public ITransactionEditMode CurrentMode
    {
      get => currentMode;
      private set => SetProperty(ref currentMode, value);
    }

    public bool IsShowingSimpleMode
    {
      get => CurrentMode == simpleMode;
      set
      {
        // Only an assignment that differs from the current state does anything, and it always
        // selects simple mode regardless of the value written.
        if (value == IsShowingSimpleMode)
          return;

        CurrentMode = simpleMode;

        // Both flags are computed from CurrentMode, so both are announced after any switch.
        OnPropertyChanged(nameof(IsShowingSimpleMode));
        OnPropertyChanged(nameof(IsShowingAdvancedMode));
      }
    }

    public bool IsShowingAdvancedMode
    {
      get => CurrentMode == advancedMode;
      set
      {
        if (value == IsShowingAdvancedMode)
          return;

        CurrentMode = advancedMode;
        
        OnPropertyChanged(nameof(IsShowingSimpleMode));
        OnPropertyChanged(nameof(IsShowingAdvancedMode));
      }
    }

    private void Cancel()
    {
      navigationService.Close(this, false);
    }

    private void Save()
    {
      var transaction = CurrentMode.CreateTransaction();

      // Null means the mode's validation failed; its errors are shown and the page stays open.
      if (transaction == null)
        return;

      WeakReferenceMessenger.Default.Send(new NotificationMessage("Se ha creado la transacción correctamente."));
      navigationService.Close(this, true);
    }

    private void RefreshAccountsList()
    {
      // Client debt and client deposit accounts are excluded from the choices.
      List<AccountViewModel> accounts = Account
        .NewQuery()
        .WhereNot("Type", AccountType.ClientDebtAccount)
        .WhereNot("Type", AccountType.ClientDepositAccount)
        .Get()
        .Select(account => new AccountViewModel(account))
        .ToList();

      // Sorted by name with culture-sensitive string comparison.
      accounts.Sort((a, b) => a.Name.CompareTo(b.Name));

      // The same list instance goes to both modes; simple mode additionally filters out locked
      // accounts when the list is set.
      simpleMode.SetAccountsList(accounts);
      advancedMode.SetAccountsList(accounts);
    }

    public void Receive(EntityChangedMessage<Account> message)
    {
      RefreshAccountsList();
    }

    public void OnNavigatedTo(NavigationEvent e)
    {
      // Accounts are loaded before prefilling, so the choices exist when the modes are
      // initialized.
      RefreshAccountsList();

      if (e.Argument is Transaction transaction)
      {
        simpleMode.InitializeFromTransaction(transaction);
        advancedMode.InitializeFromTransaction(transaction);

        // Exactly two movements fit the simple mode; for example, three movements open the
        // advanced mode.
        CurrentMode = transaction.Movements.Count == 2
          ? simpleMode
          : advancedMode;
      }
    }
  }
}
