/*
 * Gives the icon glyphs stable names of their own as compile-time constants, so callers write a
 * name such as Fa.Debt instead of a glyph and a glyph is changed in one place only.
 */
using FontAwesome.Sharp;

namespace Velvelio.App
{
    /// <summary>
    /// Icons named by what they stand for, matching the icons used for each kind of account.
    /// </summary>
    public static class Fa
    {
        public const IconChar ExchangeAlt = IconChar.ExchangeAlt;
        public const IconChar CashRegister = IconChar.CashRegister;
        public const IconChar University = IconChar.University;
        public const IconChar Building = IconChar.Building;
        public const IconChar Coins = IconChar.Coins;
        public const IconChar CreditCard = IconChar.CreditCard;
        public const IconChar Users = IconChar.Users;
        public const IconChar Walking = IconChar.PersonWalking;
        public const IconChar Debt = IconChar.WeightHanging;
        public const IconChar DepositBox = IconChar.MoneyCheckDollar;
        /// <summary>
        /// Magic and Balance resolve to the same glyph, so both look alike on screen; repointing
        /// one leaves the other unchanged.
        /// </summary>
        public const IconChar Magic = IconChar.WandMagicSparkles;
        public const IconChar Balance = IconChar.WandMagicSparkles;
        public const IconChar MoneyTip = IconChar.Scissors;
        public const IconChar MoneySimpleFromBill = IconChar.Wallet;
        public const IconChar Surprise = IconChar.FaceSurprise;
        public const IconChar Question = IconChar.Question;
    }
}
