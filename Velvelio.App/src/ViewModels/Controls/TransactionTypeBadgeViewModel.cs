using System;
using System.Linq;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.Controls
{
    /// <summary>
    /// Each transaction type has an associated badge that indicates its name and color.
    /// This view model contains that information.
    /// </summary>
    public class TransactionTypeBadgeViewModel
    {
        /// <summary>
        /// The transaction type name. This is a friendly string that can be shown to the user.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// The background color of the badge
        /// </summary>
        public string BackgroundColor { get; }

        /// <summary>
        /// The foreground color of the badge
        /// </summary>
        public string ForegroundColor { get; }

        /// <summary>
        /// The transaction type
        /// </summary>
        public TransactionType Type { get; }

        /// <summary>
        /// True if the transaction will be displayed as hidden
        /// </summary>
        public bool IsHidden { get; }

        /// <summary>
        /// Creates a new instance with the given type, optionally marking it as hidden
        /// </summary>
        public TransactionTypeBadgeViewModel(TransactionType type, bool isHidden = false)
        {
            Type = type;
            IsHidden = isHidden;
            switch (type)
            {
                case TransactionType.Other:
                    Label = "Otro";
                    ForegroundColor = "#1e3165";
                    BackgroundColor = "#e3e9f9";
                    break;
                case TransactionType.Sale:
                    Label = "Trámite";
                    ForegroundColor = "#635a24";
                    BackgroundColor = "#ffee7e";
                    break;
                case TransactionType.CashDifferences:
                    Label = "Diferencias de efectivo";
                    ForegroundColor = "#523595";
                    BackgroundColor = "#cbb6fa";
                    break;
                case TransactionType.CashExtraction:
                    Label = "Depósito bancario";
                    ForegroundColor = "#0b5c41";
                    BackgroundColor = "#b7f3df";
                    break;
                case TransactionType.Deposit:
                    Label = "Depósito de cliente";
                    ForegroundColor = "#18436e";
                    BackgroundColor = "#a0d0ff";
                    break;
                case TransactionType.PaymentMethodSettlement:
                    Label = "Liquidación de método de pago";
                    ForegroundColor = "#63174a";
                    BackgroundColor = "#dfb8d2";
                    break;
                // Here the background is the dark colour and the foreground light, unlike most
                // types; the supplier settlement, debt and bank transfer badges do the same.
                case TransactionType.ExpensePayment:
                    Label = "Pago de cuenta";
                    BackgroundColor = "#805145";
                    ForegroundColor = "#fff2f2";
                    break;
                case TransactionType.CashTransfer:
                    Label = "Paso de efectivo entre cajas";
                    ForegroundColor = "#825200";
                    BackgroundColor = "#ffe9c4";
                    break;
                case TransactionType.SupplierSettlement:
                    Label = "Liquidación de organismo";
                    ForegroundColor = "#ffe4e4";
                    BackgroundColor = "#b0321c";
                    break;
                case TransactionType.DepositRefund:
                    Label = "Reembolso a cliente";
                    ForegroundColor = "#a81c6e";
                    BackgroundColor = "#ffc2f5";
                    break;
                case TransactionType.AccountAdjustment:
                    Label = "Ajuste de cuenta";
                    ForegroundColor = "#3a3b3f";
                    BackgroundColor = "#B5B5B5";
                    break;
                case TransactionType.Debt:
                    Label = "Deuda de cliente";
                    ForegroundColor = "#FFFFFF";
                    BackgroundColor = "#437F63";
                    break;
                case TransactionType.BankTransfer:
                    Label = "Transferencia entre bancos";
                    ForegroundColor = "#FAFAFF";
                    BackgroundColor = "#28538F";
                    break;
                // A type with no case here still gets a badge, with its enum name as label and the
                // grey account adjustment colours.
                default:
                    Label = type.ToString();
                    ForegroundColor = "#3a3b3f";
                    BackgroundColor = "#B5B5B5";
                    break;
            }
        }

        /// <summary>
        /// Returns all transaction type badges
        /// </summary>
        public static TransactionTypeBadgeViewModel[] GetAllBadges()
        {
            // One badge per declared enum value, in declaration order, all marked visible; enum
            // members that share a value appear more than once.
            return ((TransactionType[])Enum.GetValues(typeof(TransactionType))).Select(x => new TransactionTypeBadgeViewModel(x, isHidden: false)).ToArray();
        }
    }
}
