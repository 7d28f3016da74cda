/*
 * Holds a cash register with an end date and an optional start date; the constructor sets all
 * three values and they cannot change afterwards.
 */
using System;
using Velvelio.App.Models;

#nullable enable
namespace Velvelio.App.Services
{
    public class CashRegisterPeriod
    {

        public CashRegisterPeriod(CashRegister cashRegister, DateTime? startingDate, DateTime endingDate)
        {
            CashRegister = cashRegister;
            StartingDate = startingDate;
            EndingDate = endingDate;
        }

        public CashRegister CashRegister { get; }
        public DateTime? StartingDate { get; }
        public DateTime EndingDate { get; }
    }
}
