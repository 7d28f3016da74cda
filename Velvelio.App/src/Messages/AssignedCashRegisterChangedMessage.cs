/*
 * Message for a change of the cash register assigned to a user at a workstation. It carries both
 * the previous and the new register so receivers can compare them.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Messages
{
    public class AssignedCashRegisterChangedMessage
    {
        public User User { get; set; }
        public Workstation Workstation { get; set; }
        public CashRegister OldCashRegister { get; set; }
        public CashRegister NewCashRegister { get; set; }

        public AssignedCashRegisterChangedMessage(User user, Workstation workstation, CashRegister oldCashRegister, CashRegister newCashRegister)
        {
            User = user;
            Workstation = workstation;
            OldCashRegister = oldCashRegister;
            NewCashRegister = newCashRegister;
        }
    }
}
