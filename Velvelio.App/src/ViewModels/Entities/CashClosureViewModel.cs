/*
 * Presents a cash register closure: opening, closing and next-opening cash, and the cash
 * surrendered between them. It also reads the counted difference from the closure's difference
 * transaction. That difference is checked against one percent of the closing amount to flag
 * suspicious closures, and the tooltip combines all of these values into one text.
 */
using System;
using Velvelio.App.Models;
using Velvelio.App.ViewModels.Controls;

namespace Velvelio.App.ViewModels.Entities
{
    public class CashClosureViewModel : EntityViewModel<CashClosure>
    {
        /// <summary>
        /// Fraction of the closing cash above which a difference is flagged; 0.01m is one percent,
        /// also shown in the warning text.
        /// </summary>
        public const decimal SuspiciousPercentage = 0.01m;

        UserAvatarViewModel avatar;

        public string DisplayId => Model.DisplayId;

        public DateTime CreatedAt => Model.CreatedAt;
        public DateTime StartingDate => Model.StartingDate;
        public DateTime EndingDate => Model.EndingDate;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public UserAvatarViewModel Avatar => avatar ??= new(Model.UserId, Model.User.Name);

        public User User => Model.User;
        public CashRegister CashRegister => Model.CashRegister;
        public string Workstation => Model.Workstation.Name;

        public decimal StartingCashAmount => Model.StartingCashAmount;
        public decimal EndingCashAmount => Model.EndingCashAmount;
        public decimal DeltaCashAmount => Model.EndingCashAmount - Model.StartingCashAmount;
        /// <summary>
        /// A closure without a difference transaction counts as zero difference. Signed as its
        /// movement on the register's cash account: a shortage is negative.
        /// </summary>
        public decimal DifferenceCashAmount => Model.DifferenceTransaction?.Movements
            .FirstOrDefault(m => m.AccountId == Model.CashRegister.CashAccountId)?.Amount ?? 0m;
        public decimal NextOpeningCashAmount => Model.NextOpeningCashAmount;
        /// <summary>
        /// Cash handed over at closing; for example, closing 5000 minus 1000 kept for the next
        /// opening gives 4000.
        /// </summary>
        public decimal SurrenderedCashAmount => EndingCashAmount - NextOpeningCashAmount;
        /// <summary>
        /// Compares the signed difference, so with a non-negative closing amount only a positive
        /// difference can pass the threshold. For example, closing 5000 gives a threshold of 50, so
        /// 60 is flagged while -60 is not.
        /// </summary>
        public bool DifferenceIsSuspicious => DifferenceCashAmount > (EndingCashAmount * SuspiciousPercentage);
        public string DifferenceIsSuspiciousToolTip {
            get
            {
                var difference = DifferenceCashAmount;
                var startingAmount = StartingCashAmount;
                var endingAmount = EndingCashAmount;
                // Dividing a decimal by zero throws, so a zero closing amount gives a ratio of
                // zero. Otherwise, for example, 60 over 5000 is 0.012, printed as a percentage.
                var differenceRatio = endingAmount == 0 ? 0m : difference / endingAmount;
                var differenceToolTip = $"Monto de apertura: \t{startingAmount:C2}\n" +
                    $"Monto de cierre: \t\t{endingAmount:C2}\n" +
                    $"Diferencia: \t\t{difference:C2} ({differenceRatio:P})";

                if (!DifferenceIsSuspicious)
                {
                    return differenceToolTip;
                }
                else
                {
                    // A suspicious closure gets a warning line above the same details.
                    return $"ATENCIÓN: Las diferencias de caja son mayores al {SuspiciousPercentage:P0} del monto de cierre.\n\n{differenceToolTip}";
                }
            }
        }

        public string Notes => Model.Notes;

        public CashClosureViewModel(CashClosure model) : base(model) { }

    }
}
