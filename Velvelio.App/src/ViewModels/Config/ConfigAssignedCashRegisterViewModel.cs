/*
 * Shows every user and workstation pair as a grid cell holding that pair's assigned cash register,
 * and saves a change to a cell straight to the database. Refresh loads users, workstations,
 * registers and assignments, builds one CellViewModel per pair and stores it in a dictionary that
 * GetCashRegister reads. Setting a cell's selection calls Save, which replaces the pair's row in a
 * transaction and then sends a change message and a notification. A change to a user, workstation
 * or register triggers a full Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using FontAwesome.Sharp;
using Velvelio.Database;
using Velvelio.App.Models;
using Velvelio.App.Messages;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Config {
    public class ConfigAssignedCashRegisterViewModel : ObservableRecipient, INavigationPage, IRecipient<EntityChangedMessage<CashRegister>>, IRecipient<EntityChangedMessage<User>>, IRecipient<EntityChangedMessage<Workstation>> {
        public IEnumerable<UserViewModel> Users {
            get => users;
            set => SetProperty(ref users, value);
        }
        public IEnumerable<Workstation> Workstations {
            get => workstations;
            set => SetProperty(ref workstations, value);
        }
        public IEnumerable<CashRegisterViewModel> CashRegisters {
            get => cashRegisters;
            set => SetProperty(ref cashRegisters, value);
        }

        public IRelayCommand RefreshCommand { get; }

        public string Title => "Asignación de Cajas";

        private CellViewModel selectedCell;

        public CellViewModel SelectedCell {
            get => selectedCell;
            set => SetProperty(ref selectedCell, value);
        }

        public IconChar Icon => IconChar.UserShield;

        public event EventHandler Refreshed;

        private IEnumerable<UserViewModel> users = new List<UserViewModel>();
        private IEnumerable<Workstation> workstations = new List<Workstation>();
        private IEnumerable<CashRegisterViewModel> cashRegisters = new List<CashRegisterViewModel>();
        private readonly Dictionary<UserWorkstation, CellViewModel> assignmentsVMs = new();

        public ConfigAssignedCashRegisterViewModel() {
            RefreshCommand = new RelayCommand(Refresh);
        }

        public void OnNavigatedTo(NavigationEvent e) {
            Refresh();
        }

        /// <summary>
        /// Throws KeyNotFoundException when no cell exists for the pair, as before the first
        /// Refresh; keys compare by ids, not by instance.
        /// </summary>
        public CellViewModel GetCashRegister(User user, Workstation workstation) {
            return assignmentsVMs[new UserWorkstation(user, workstation)];
        }

        private void Refresh() {
            var users = User.All();
            var workstations = Workstation.All();
            var cashRegisters = CashRegister.All();
            // An entry built from null heads the list, giving each cell a no-register choice ahead
            // of the real registers.
            var cashRegisterVMs = new List<CashRegisterViewModel> { new CashRegisterViewModel(null) };
            cashRegisterVMs.AddRange(cashRegisters.Select(model => new CashRegisterViewModel(model)));
            var assignments = AssignedCashRegister.All();
            foreach(var user in users) {
                foreach(var workstation in workstations) {
                    // Assignments are matched in memory per pair, so 3 users and 2 workstations
                    // yield 6 cells; a pair with no row gets a null assignment, and a register id
                    // missing from the loaded list gives a null register.
                    AssignedCashRegister assignment = assignments.FirstOrDefault(a => a.UserId == user.Id && a.WorkstationId == workstation.Id);
                    CashRegister cashRegister = assignment == null ? null : cashRegisters.FirstOrDefault(cr => cr.Id == assignment.CashRegisterId);

                    var cellVM = new CellViewModel(this, user, workstation, cashRegister, assignment);
                    assignmentsVMs[new UserWorkstation(user, workstation)] = cellVM;
                }
            }

            // Lists are published only after every cell is stored, so lookups made on these
            // property changes or on Refreshed find their cells.
            CashRegisters = cashRegisterVMs;
            Workstations = workstations;
            Users = users.Select(user => new UserViewModel(user));
            Refreshed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes cashRegister the pair's assignment, or removes it when null, and returns the row
        /// now in force. If the existing row has the same register id, it is returned without a
        /// write; otherwise all rows for the pair are deleted and a new one is inserted with the
        /// signed-in user as creator. Example: with 7 assigned and 9 chosen, the row for 7 is
        /// deleted and a new row for 9 is returned.
        /// </summary>
        public AssignedCashRegister Save(User user, Workstation workstation, CashRegister cashRegister) {
            // Set inside the transaction and read afterwards, so the change message can carry the
            // previous register.
            AssignedCashRegister actualAssignment = null;
            AssignedCashRegister result = DB.Transaction(() => {
                actualAssignment = AssignedCashRegister.Where("UserId", user.Id).Where("WorkstationId", workstation.Id).FirstOrDefault();
                if(actualAssignment != null) {
                    if(actualAssignment.CashRegisterId == cashRegister?.Id) {
                        return actualAssignment;
                    }
                    AssignedCashRegister.Where("UserId", user.Id).Where("WorkstationId", workstation.Id).Delete();
                }
                if(cashRegister != null) {
                    var newAssignment = new AssignedCashRegister {
                        UserId = user.Id,
                        WorkstationId = workstation.Id,
                        CashRegisterId = cashRegister.Id,
                        CreatedByUserId = Auth.UserId()
                    };
                    newAssignment.Save();
                    return newAssignment;
                }
                return null;
            });

            if(user.Id == Auth.UserId()) {
                Auth.User().Refresh(true);
            }

            // Sent even when the same register was chosen and nothing was written; the previous
            // register is null when there was no row.
            WeakReferenceMessenger.Default.Send(new AssignedCashRegisterChangedMessage(user, workstation, actualAssignment?.CashRegister, cashRegister));
            WeakReferenceMessenger.Default.Send(new NotificationMessage(GetSuccessNotificationText(user, workstation, cashRegister)));

            return result;
        }

        /// <summary>
        /// Picks one of four texts: own user or another user, crossed with register assigned or
        /// assignment removed; texts about another user tell them to sign out and back in.
        /// </summary>
        private string GetSuccessNotificationText(User user, Workstation workstation, CashRegister cashRegister) {
            if(user.Id == Auth.UserId()) {
                Auth.User().Refresh(true);
                if(cashRegister != null) {
                    return $"Se ha asignado la caja {cashRegister.Name} en {workstation.Name} para tu usuario.";
                }
                return $"Se ha sacado la asignación de caja en {workstation.Name} para tu usuario.";
            }

            if(cashRegister != null) {
                return $"Se ha asignado la caja {cashRegister.Name} en {workstation.Name} a {user.Name}. Si {user.Name} se encuentra logueado en ZenroVel, deberá cerrar sesión y volver a entrar.";
            }
            return $"Se ha sacado la asignación de caja en {workstation.Name} a {user.Name}. Si {user.Name} se encuentra logueado en ZenroVel, deberá cerrar sesión y volver a entrar.";
        }

        /// <summary>
        /// Any entity change rebuilds everything; ObservableRecipient registers these handlers only
        /// while IsActive is true.
        /// </summary>
        public void Receive(EntityChangedMessage<Workstation> message) {
            Refresh();
        }

        public void Receive(EntityChangedMessage<User> message) {
            Refresh();
        }

        public void Receive(EntityChangedMessage<CashRegister> message) {
            Refresh();
        }

        /// <summary>
        /// Default struct equality compares the two ids, so keys built from different User or
        /// Workstation instances with the same ids match.
        /// </summary>
        private readonly struct UserWorkstation {
            public UserWorkstation(User user, Workstation workstation) {
                UserId = user.Id;
                WorkstationId = workstation.Id;
            }

            public long UserId { get; }
            public long WorkstationId { get; }
        }

        /// <summary>
        /// Setting the selection saves at once; CreatedAt and CreatedByUser read the assignment
        /// Save returned, so they are re-raised after each change.
        /// </summary>
        public class CellViewModel : ObservableObject {
            private AssignedCashRegister currentAssignedCashRegister;
            private CashRegisterViewModel selectedCashRegister;
            private readonly ConfigAssignedCashRegisterViewModel parentVM;

            public User User { get; internal set; }

            public Workstation Workstation { get; internal set; }

            public CashRegisterViewModel SelectedCashRegister {
                get => selectedCashRegister;
                set {
                    // Assigning the current value returns early, so no save runs.
                    if(selectedCashRegister == value) { return; }
                    selectedCashRegister = value;
                    currentAssignedCashRegister = parentVM.Save(User, Workstation, selectedCashRegister);
                    OnPropertyChanged(nameof(CreatedAt));
                    OnPropertyChanged(nameof(CreatedByUser));
                }
            }

            public IEnumerable<CashRegisterViewModel> CashRegistersList => parentVM.CashRegisters;
            public DateTime? CreatedAt => currentAssignedCashRegister?.CreatedAt;
            public User CreatedByUser => currentAssignedCashRegister?.CreatedByUser;

            public CellViewModel(ConfigAssignedCashRegisterViewModel parentVM, User user, Workstation workstation, CashRegister cashRegister, AssignedCashRegister currentAssignedCashRegister) {
                this.parentVM = parentVM;
                User = user;
                Workstation = workstation;
                this.currentAssignedCashRegister = currentAssignedCashRegister;
                // Set through the field so that building a cell during Refresh never calls Save.
                selectedCashRegister = new CashRegisterViewModel(cashRegister);
            }
        }
    }
}
