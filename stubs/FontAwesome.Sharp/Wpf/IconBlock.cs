// Stand-in for FontAwesome.Sharp (not served by any registry here): a text block that shows an icon as a plain glyph.
using System.Windows;
using System.Windows.Controls;

namespace FontAwesome.Sharp
{
    /// <summary>
    /// Shows the Icon as a Unicode symbol close to the Font Awesome one, in the block's Foreground.
    /// </summary>
    public class IconBlock : TextBlock
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon),
            typeof(IconChar),
            typeof(IconBlock),
            new PropertyMetadata(IconChar.None, OnIconChanged));

        public IconChar Icon
        {
            get => (IconChar)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IconBlock)d).Text = Glyph((IconChar)e.NewValue);
        }

        /// <summary>
        /// An IconChar not listed here shows empty text in this stub, while FontAwesome.Sharp draws
        /// each IconChar from its icon font.
        /// </summary>
        private static string Glyph(IconChar icon) => icon switch
        {
            IconChar.Award => "🏆",
            IconChar.Ban => "⊘",
            IconChar.Bolt => "⚡",
            IconChar.Briefcase => "💼",
            IconChar.Bug => "🐞",
            IconChar.Building => "🏢",
            IconChar.BuildingColumns => "🏛",
            IconChar.Calendar => "📅",
            IconChar.Car => "🚗",
            IconChar.CashRegister => "🏧",
            IconChar.ChartBar => "📊",
            IconChar.ChartPie => "◔",
            IconChar.Check => "✔",
            IconChar.CircleChevronRight => "➜",
            IconChar.CircleInfo => "ℹ",
            IconChar.Coins => "💰",
            IconChar.CreditCard => "💳",
            IconChar.Cube => "📦",
            IconChar.Database => "🗄",
            IconChar.Desktop => "🖥",
            IconChar.DollarSign => "$",
            IconChar.DotCircle => "◉",
            IconChar.EllipsisV => "⋮",
            IconChar.ExchangeAlt => "⇄",
            IconChar.FaceSurprise => "😮",
            IconChar.Filter => "▽",
            IconChar.Fire => "🔥",
            IconChar.Gear => "⚙",
            IconChar.InfoCircle => "ℹ",
            IconChar.List => "☰",
            IconChar.MoneyCheckAlt => "💵",
            IconChar.MoneyCheckDollar => "💵",
            IconChar.MugSaucer => "☕",
            IconChar.PersonWalking => "🚶",
            IconChar.PiggyBank => "🐷",
            IconChar.Question => "?",
            IconChar.Receipt => "🧾",
            IconChar.RightLeft => "⇆",
            IconChar.Rocket => "🚀",
            IconChar.Scissors => "✂",
            IconChar.ShoppingCart => "🛒",
            IconChar.Star => "★",
            IconChar.Tag => "🏷",
            IconChar.University => "🏛",
            IconChar.User => "👤",
            IconChar.UserShield => "🛡",
            IconChar.Users => "👥",
            IconChar.Walking => "🚶",
            IconChar.Wallet => "👛",
            IconChar.WandMagicSparkles => "✨",
            IconChar.WeightHanging => "⚖",
            _ => "",
        };
    }
}
