/*
 * Wraps an Account model and exposes read-only display values for it. The display name can be
 * overridden without touching the model. PermissionLevel is looked up from Auth.User() on first
 * read and cached, and IsBalanceHidden is derived from it. Static switch tables map each
 * AccountType to a category, icon, image path and info text. Category, Icon, Image and InfoText
 * return empty or zero values when there is no model, while the other properties dereference Model
 * and throw in that case.
 */
using System;
using FontAwesome.Sharp;
using Velvelio.App.Models;
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Entities
{
    /// <summary>
    /// Read-only view of an account with display texts, icons and images per account type, plus the
    /// balance visibility derived from the current user's permission.
    /// </summary>
    public class AccountViewModel : EntityViewModel<Account>
    {
        /// <summary>
        /// Null means no override is active. It is set by the two-argument constructor or the Name
        /// setter.
        /// </summary>
        string? nameOverride;

        /// <summary>
        /// Stays null until PermissionLevel is first read. Being nullable lets "not yet queried" be
        /// told apart from every enum value, including the zero one.
        /// </summary>
        AccountPermissionLevel? permissionLevel;

        /// <summary>
        /// A non-null override replaces the stored name for display only. Setting it to null
        /// restores the model's name.
        /// </summary>
        public string Name { get => nameOverride ?? Model!.Name; set => nameOverride = value; }

        public DateTime CreatedAt => Model!.CreatedAt;
        public DateTime UpdatedAt => Model!.UpdatedAt;

        /// <summary>
        /// The raw balance is returned whatever the permission level. Hiding it is left to
        /// consumers that also read IsBalanceHidden.
        /// </summary>
        public decimal CurrentBalanceAmount => Model!.BalanceAmount;
        /// <summary>
        /// A zero balance is not negative, so it returns false.
        /// </summary>
        public bool CurrentBalanceAmountIsNegative => CurrentBalanceAmount < 0;

        #region permissions

        public AccountPermissionLevel PermissionLevel
        {
            get
            {
                // The permission level is queried once per instance and cached. Later permission
                // changes are not seen until a new view model is created.
                if (permissionLevel is null)
                {
                    // The lookup uses the account id, so Model must be set and Auth.User() must
                    // return a user at this point.
                    var currentPermissionLevel = Auth.User().GetPermissionLevel(Model!.Id);
                    // The result is stored before returning, so every later read takes the cached
                    // branch below.
                    permissionLevel = currentPermissionLevel;
                    return currentPermissionLevel;
                }
                else
                {
                    return permissionLevel.Value;
                }
            }
        }

        /// <summary>
        /// Only Full permission shows the balance. Every lower level hides it.
        /// </summary>
        public bool IsBalanceHidden => PermissionLevel != AccountPermissionLevel.Default;

        #endregion

        /// <summary>
        /// Unlike the grouped display properties below, this has no null guard and throws without a
        /// model.
        /// </summary>
        public AccountType Type => Model!.Type;

        #region Properties

        /// <summary>
        /// A null model yields "", the same value internal account types get, so the two cases look
        /// alike in the UI.
        /// </summary>
        public string Category => Model is null ? "" : GetCategory(Model.Type);

        /// <summary>
        /// With no model, this returns the zero IconChar value rather than IconChar.None.
        /// </summary>
        public IconChar Icon => Model is null ? 0 : GetIcon(Model.Type);

        /// <summary>
        /// A missing model and an unmapped type both give "", so the view cannot tell them apart.
        /// </summary>
        public string Image => Model is null ? "" : GetImage(Model.Type);

        /// <summary>
        /// The model's stored name is passed, not Name. A display-name override therefore never
        /// appears in the info text.
        /// </summary>
        public string InfoText => Model is null ? "" : GetInfoText(Model.Type, Model.Name);

        #endregion

        #region Statics

        /// <summary>
        /// Internal types map to an empty category so they appear ungrouped. Unknown types fall
        /// under "Otros".
        /// </summary>
        static string GetCategory(AccountType accountType) => accountType switch
        {
            AccountType.CashAccount => "Cajas",
            AccountType.PaymentMethodAccount => "Métodos de pago",
            AccountType.PaymentMethodFeesAccount => "Métodos de pago",
            AccountType.ExpensesAccount => "Cuentas de egreso",
            AccountType.BankAccount => "Cuentas bancarias",
            AccountType.SupplierAccount => "Organismos",
            AccountType.CashDifferencesAccount => "",
            AccountType.IncomeAccount => "",
            AccountType.AdjustmentsAccount => "",
            AccountType.ClientDebtAccount => "",
            AccountType.ClientDepositAccount => "",
            _ => "Otros",
        };

        /// <summary>
        /// Being public and static, it can be used without a view model instance. Any type outside
        /// the listed cases maps to IconChar.None.
        /// </summary>
        public static IconChar GetIcon(AccountType accountType) => accountType switch
        {
            AccountType.PaymentMethodAccount => IconChar.CreditCard,
            AccountType.PaymentMethodFeesAccount => IconChar.Scissors,
            AccountType.CashAccount => IconChar.CashRegister,
            AccountType.ExpensesAccount => IconChar.Wallet,
            AccountType.BankAccount => IconChar.University,
            AccountType.CashDifferencesAccount => IconChar.FaceSurprise,
            AccountType.SupplierAccount => IconChar.Building,
            AccountType.IncomeAccount => IconChar.Coins,
            AccountType.AdjustmentsAccount => IconChar.WandMagicSparkles,
            AccountType.ClientDebtAccount => IconChar.WeightHanging,
            AccountType.ClientDepositAccount => IconChar.MoneyCheckDollar,
            _ => IconChar.None,
        };

        /// <summary>
        /// Each case returns a rooted resource path ending in 96.png. Unmapped types give "".
        /// </summary>
        public static string GetImage(AccountType accountType) => accountType switch
        {
            AccountType.PaymentMethodAccount => "/Resources/CashAndCreditCard96.png",
            AccountType.PaymentMethodFeesAccount => "/Resources/Fees96.png",
            AccountType.CashAccount => "/Resources/CashRegister96.png",
            AccountType.ExpensesAccount => "/Resources/Wallet96.png",
            AccountType.BankAccount => "/Resources/Bank96.png",
            AccountType.CashDifferencesAccount => "/Resources/Cash96.png",
            AccountType.SupplierAccount => "/Resources/Supplier96.png",
            AccountType.IncomeAccount => "/Resources/Profit96.png",
            AccountType.AdjustmentsAccount => "/Resources/Ledger96.png",
            AccountType.ClientDebtAccount => "/Resources/Debt96.png",
            AccountType.ClientDepositAccount => "/Resources/Deposit96.png",
            _ => "",
        };

        /// <summary>
        /// name is inserted for payment method, supplier, fees, cash, bank and expenses accounts.
        /// For example, an ExpensesAccount named Luz has "Luz" quoted inside its text.
        /// </summary>
        static string GetInfoText(AccountType type, string name)
        {
            // The business name is read on every call, including for types whose text doesn't use
            // it.
            var businessName = SharedValue.GetBusinessName();
            // The supplier text uses both values: with name Acme, it says the business owes money
            // to Acme. Unmapped types return "".
            return type switch
            {
                AccountType.PaymentMethodAccount => $"Un saldo positivo indica que se hicieron trámites con {name} y aún no fueron liquidadas.",
                AccountType.SupplierAccount => $"Un saldo negativo indica que se hicieron trámites de productos cuyo organismo es {name} y aún no fueron liquidadas. " +
                        $"Esto significa que {businessName} debe dinero a {name}. " +
                        $"Si el saldo es cero, significa que {businessName} no debe dinero a {name}.", // no debe dinero al organismo
                AccountType.PaymentMethodFeesAccount => $"En esta cuenta ZenroVel registra todos las comisiones del medio de pago {name} al realizar una liquidación y otros ajustes de cuenta. " +
                        $"Esta cuenta es manejada automáticamente por ZenroVel.",
                AccountType.CashAccount => $"El saldo de esta cuenta refleja la cantidad de dinero en efectivo presente en {name} en todo momento.",
                AccountType.BankAccount => $"El saldo de esta cuenta refleja la cantidad de dinero presente en {name} en todo momento.",
                AccountType.CashDifferencesAccount => $"ZenroVel utiliza esta cuenta para registrar la cantidad de dinero en efectivo faltante o sobrante al momento de cerrar una caja. " +
                        $"Esta cuenta es manejada automáticamente por ZenroVel.",
                AccountType.IncomeAccount => $"ZenroVel utiliza esta cuenta para registrar la cantidad de dinero ganado por {businessName} en concepto de emolumentos al momento de realizar una liquidación de organismo. " +
                        $"IMPORTANTE: No utilice nunca esta cuenta para realizar pagos de forma manual, utilice las cuentas de cajas y bancos.",
                AccountType.ExpensesAccount => $"Esta cuenta registra todos los pagos que fue haciendo {businessName} en concepto de \"{name}\". " +
                        $"El saldo de esta cuenta siempre debe ser positivo y crecer de forma indefinida. " +
                        $"Puede utilizar el filtro por fechas para conocer lo gastos en un período determinado.",
                AccountType.AdjustmentsAccount => $"ZenroVel utiliza esta cuenta para registrar cada vez que se realiza un ajuste del saldo de una cuenta.",
                AccountType.ClientDebtAccount => $"ZenroVel utiliza esta cuenta para registrar la cantidad de dinero de deuda y pagos que se hicieron correspondiente a la deuda de un cliente. " +
                        $"Esta cuenta es manejada automáticamente por ZenroVel.",
                AccountType.ClientDepositAccount => $"ZenroVel utiliza esta cuenta para registrar la cantidad de dinero depositado por un cliente. " +
                        $"Esta cuenta es manejada automáticamente por ZenroVel.",
                _ => "",
            };
        }

        #endregion

        /// <summary>
        /// The model may be null, in which case only the null-guarded properties can be read
        /// safely. No name override is set.
        /// </summary>
        public AccountViewModel(Account? model) : base(model) { }

        /// <summary>
        /// The override is applied only after the base constructor has set the model.
        /// </summary>
        public AccountViewModel(Account? model, string? nameOverride) : base(model) { Name = nameOverride; }
    }
}
