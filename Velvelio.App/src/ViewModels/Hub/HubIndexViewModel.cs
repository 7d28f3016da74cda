/*
 * Backs a hub page that lists the transaction wizards a user can start and opens the one they
 * pick. When the page is navigated to, it reads the business name, builds a fixed array of Option
 * entries, and keeps only those whose IsEnabled check passes at that moment in Options. Running
 * OpenOptionCommand calls the chosen option's Action with the injected navigation service, which
 * navigates to that wizard's view model. Each option also carries InfoTransaction descriptors,
 * built with chained AddFrom/AddTo calls, listing the account kinds money leaves and enters. Until
 * OnNavigatedTo runs, Options is empty and BusinessName is an empty string.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.NewSale;
using Action = System.Action;

namespace Velvelio.App.ViewModels.Hub
{
    public partial class HubIndexViewModel : ObservableObject, INavigationPage
    {
        /// <summary>
        /// Injected once through the constructor and passed to each option's Action when it is
        /// opened, so options never hold their own reference to navigation.
        /// </summary>
        private readonly INavigationService navigationService;
        /// <summary>
        /// Icon and Title are fixed and do not depend on navigation state.
        /// </summary>
        public IconChar Icon => Fa.ExchangeAlt;
        public string Title => "Nueva transacción";

        /// <summary>
        /// Filled on each navigation and embedded into some option descriptions, so it must be set
        /// before InitializeOptions runs.
        /// </summary>
        public string BusinessName { get; private set; } = string.Empty;
        /// <summary>
        /// Starts as an empty array so bindings see an empty list, not null, before the first
        /// navigation replaces it.
        /// </summary>
        public IEnumerable<Option> Options { get; private set; } = Array.Empty<Option>();


        /// <summary>
        /// Only stores the service and creates the command; options are not built here but on every
        /// navigation, so permission checks and the business name are read fresh each time.
        /// </summary>
        public HubIndexViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;

            // The command's parameter is the Option bound from the view, and a null parameter
            // reaches OpenOption as null.
            OpenOptionCommand = new RelayCommand<Option>(OpenOption);
        }

        /// <summary>
        /// Delegates all navigation to the option itself, so this page needs no knowledge of the
        /// individual wizard view models.
        /// </summary>
        private void OpenOption(Option? option)
        {
            // A null parameter, for example when nothing is bound yet, is ignored instead of
            // throwing.
            if (option == null)
            {
                return;
            }

            // Action defaults to a no-op, so an option without an explicit Action does nothing
            // here instead of failing.
            option.Action(navigationService);
        }

        public IRelayCommand<Option> OpenOptionCommand { get; }

        /// <summary>
        /// Runs on each arrival at the page; the order of the two steps matters because the
        /// description texts copy BusinessName when the options are built.
        /// </summary>
        public void OnNavigatedTo(NavigationEvent e)
        {
            // Read before InitializeOptions; if these two lines were swapped, descriptions would
            // embed an empty or stale name.
            BusinessName = SharedValue.GetBusinessName();

            // Rebuilds the whole list, so a change in the user's permissions between visits
            // changes which options appear.
            InitializeOptions();
        }

        private Option? selectedOption;
        /// <summary>
        /// SetProperty stores the value and raises a change notification only when the new value
        /// differs from the old one.
        /// </summary>
        public Option? SelectedOption
        {
            get => selectedOption;
            set => SetProperty(ref selectedOption, value);
        }

        /// <summary>
        /// Declares every option inline, then filters by IsEnabled; the descriptions' interpolated
        /// BusinessName is captured as a plain string at this point and does not follow later
        /// changes.
        /// </summary>
        private void InitializeOptions()
        {
            // Entries appear in declaration order, and the filter preserves it, so this order is
            // the order shown to the user.
            Option[] allOptions =
            {
                new()
                {
                    // Each entry pairs a navigation lambda with InfoTransaction rows; an entry can
                    // have several rows, as the deposit and cash closing entries do, or none, as
                    // the last entry does.
                    Name = "Movimiento de efectivo entre cajas",
                    Image = "/Resources/Cash96.png",
                    Action = s => s.Navigate<HubCashTransferViewModel>(),
                    InfoTransactions = new[]
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.CashRegister, "Caja")
                            .AddTo(Fa.CashRegister, "Caja"),
                    },
                    Description = "Utiliza este asistente para indicar que se pasó dinero en efectivo de una caja a otra.",
                },
                new()
                {
                    Name = "Retiro de efectivo de caja",
                    Image = "/Resources/CashRegister96.png",
                    Action = s => s.Navigate<HubCashExtractionViewModel>(),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.CashRegister, "Caja")
                            .AddTo(Fa.University, "Banco")
                    },
                    Description = "Utiliza este asistente para indicar que se retiró dinero en efectivo de una caja y se lo depositó en una cuenta bancaria.",
                },
                new()
                {
                    Name = $"Deuda de cliente",
                    Image = "/Resources/Debt96.png",
                    Action = s => s.Navigate<HubDebtViewModel>(),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.Balance, "Ajuste de cuentas")
                            .AddTo(Fa.Debt, "Deuda por cobrar")
                    },
                    Description = "Utiliza este asistente para crear una nueva deuda de cliente sin asociarla a ningun trámite." +
                                  " Para crear una deuda de cliente asociada a un trámite, utilice la opción de \"Trámite\" y" +
                                  " seleccione \"Deuda de cliente\" como medio de pago.",
                },
                new()
                {
                    Name = "Condonación de deuda de cliente",
                    Image = "/Resources/DebtCancel96.png",
                    Action = s => s.Navigate<HubDebtCondonationViewModel>(),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.Debt, "Deuda por cobrar")
                            .AddTo(Fa.Magic, "Ajuste de cuentas")
                    },
                    Description = "Utiliza este asistente para perdonar total o parcialmente una deuda de cliente. Al perdonar una deuda de cliente, se dará por pagada la deuda y " + BusinessName + " pierde el derecho a cobrarla en un futuro. ",
                },
                new()
                {
                    Name = "Depósito de cliente",
                    Image = "/Resources/ApprovedTransaction96.png",
                    Action = s => s.Navigate<HubDepositViewModel>(),
                    InfoTransactions = new InfoTransaction[]
                    {
                        new InfoTransaction().
                            AddFrom(Fa.DepositBox, "Depósito de cliente")
                            .AddTo(Fa.University, "Banco"),

                        new InfoTransaction().
                            AddFrom(Fa.DepositBox, "Depósito de cliente")
                            .AddTo(Fa.CashRegister , "Caja")
                    },
                    Description = "Utiliza este asistente para crear un nuevo depósito bancario o depósito en efectivo en una caja de cliente. Luego este depósito podrá ser utilizado como medio de pago en un trámite más tarde.",
                },
                new()
                {
                    Name = "Reembolso de depósito de cliente",
                    Image = "/Resources/Refund96.png",
                    Action = s => s.Navigate<HubDepositRefundViewModel>(),
                    InfoTransactions = new InfoTransaction[]
                    {
                        new InfoTransaction().
                            AddFrom(Fa.University, "Banco")
                            .AddFrom(Fa.CashRegister, "Caja")
                            .AddTo(Fa.DepositBox, "Depósito de cliente")
                    },
                    Description = "Utiliza este asistente para indicar cuando se quiera reembolsar o devolver el dinero de un depósito de cliente, tanto de forma parcial como total. \n" +
                                  "El reembolso puede ser en efectivo o con un depósito bancario. "
                },
                new()
                {
                    Name = "Liquidación de medio de pago",
                    Image = "/Resources/CashAndCreditCard96.png",
                    Action = s => s.Navigate<HubPaymentMethodSettlementViewModel>(),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.CreditCard, "Medio de pago")
                            .AddTo(Fa.University , "Banco")
                            .AddTo(Fa.MoneyTip , "Comisiones")
                    },
                    Description = $"Todos las trámites que se hacen normalmente, generan una deuda del medio de pago para con {BusinessName}. Liquidar un medio de pago, " +
                                  $"significa que el medio de pago le pagó lo correspondiente a {BusinessName}. " +
                                  "El dinero pagado por el medio de pago se depositará en un banco y se anotarán las comisiones cobradas por el medio de pago.",
                },
                new()
                {
                    Name = "Liquidación de organismo",
                    Image = "/Resources/Supplier96.png",
                    Action = s => s.Navigate<HubSupplierSettlementViewModel>(),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.CashRegister , "Caja")
                            .AddFrom(Fa.University, "Banco")
                            .AddFrom(Fa.Coins , "Emolumentos")
                            .AddTo(Fa.Building , "Organismo")
                    },
                    Description = $"Todas las compras que se hacen normalmente, generan una deuda de {BusinessName} para con el organismo. " +
                                  $"Liquidar un organismo, significa que {BusinessName} le pagó lo correspondiente al organismo. " +
                                  "Se anotarán la ganancia generada por el total de los trámites en la cuenta de emolumentos",
                },
                new()
                {
                    Name = "Pago de cuenta de egreso",
                    Image = "/Resources/Wallet96.png",
                    Action = s => s.Navigate<HubExpensePaymentViewModel>(),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.CashRegister , "Caja")
                            .AddFrom(Fa.University, "Banco")
                            .AddTo(Fa.MoneySimpleFromBill, "Cuenta de egreso")
                    },
                    Description = "Utiliza este asistente para indicar que se pagó una cuenta de egreso como por ejemplo, la cuenta de luz, gastos de imprenta, sueldos de empleados o compras varias.",
                },

                new()
                {
                    Name = "Transferencia entre bancos",
                    Image = "/Resources/Bank96.png",
                    Action = s => s.Navigate<HubBankTransferViewModel>(),
                    InfoTransactions = new[]
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.University, "Banco")
                            .AddTo(Fa.University, "Banco")
                    },
                    Description = "Utiliza este asistente para indicar que se transfiró dinero entre dos cuentas bancarias.",
                },

                new()
                {
                    Name = "Trámite",
                    Image = "/Resources/Receipt96.png",
                    Action = s => s.Navigate<SaleEditViewModel>(),
                    IsEnabled = () =>Auth.Can(new Auth.PolicyMethod(Policies.SalePolicy.Create)),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.Building , "Organismo(s)")
                            .AddTo(Fa.CashRegister , "Caja")
                            .AddTo(Fa.CreditCard , "Medio(s) de pago")
                            .AddTo(Fa.Users , "Cliente por cobrar")
                            .AddTo(Fa.Walking , "Clientes de paso por cobrar")
                    },
                    Description = "Utiliza este asistente para crear un nuevo trámite. Los trámites agrupan uno o más productos y uno o más pagos. ",
                },

                new()
                {
                    Name = "Cierre de caja",
                    Image = "/Resources/PiggyBank96.png",
                    Action = s => s.Navigate<CashReport.CashRegisterDetailsViewModel>(),
                    IsEnabled = () =>Auth.Can(new Auth.PolicyMethod(Policies.CashRegisterPolicy.CloseAny)),
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.CashRegister , "Caja")
                            .AddTo(Fa.Surprise, "Diferencias de efectivo"),
                        new InfoTransaction()
                            .AddFrom(Fa.CashRegister , "Caja")
                            .AddTo(Fa.University , "Cuenta(s) Bancaria(s)")
                    },
                    Description = "Al cerrar una caja se congelará el estado actual de la caja y todos los trámites para que pueda ser consultado luego. \n" +
                     "Una vez cerrada una caja podrá ver todas los trámites en ese período e imprimir un informe de caja si lo desea.",
                },

                new()
                {
                    Name = "Ajuste de cuenta",
                    Image = "/Resources/Magic96.png",
                    Action = s => s.Navigate<HubAccountAdjustmentViewModel>(),
                    IsEnabled = () =>Auth.User().IsAdmin,
                    InfoTransactions = new []
                    {
                        new InfoTransaction()
                            .AddFrom(Fa.Question , "Cuenta")
                            .AddTo(Fa.Magic , "Ajuste")
                    },
                    Description = "Utiliza este asistente para ajustar el saldo de una cuenta a un monto y fecha específicos",
                },
                new()
                {
                    Name = "Otra transacción",
                    Image = "/Resources/QuestionMark96.png",
                    Action = s => s.Navigate<HubTransactionEditViewModel>(),
                    InfoTransactions = Array.Empty<InfoTransaction>(),
                    Description = "Utiliza este asistente para crear una transacción que no se encuentra en ninguna de las opciones anteriores."
                },
            };

            // Where calls each IsEnabled once here; ToList stores the result, so later reads of
            // Options do not repeat the checks. Only three entries set IsEnabled (two through
            // Auth.Can with a policy, one through the current user's IsAdmin flag); the others use
            // the default that returns true and are always kept. With the admin check false and
            // both policy checks true, for example, 13 of the 14 entries remain.
            Options = allOptions
                .Where(x => x.IsEnabled())
                .ToList();
        }

        /// <summary>
        /// Describes one account kind by an icon and a display label; it holds no balance or
        /// identifier, only what the page shows.
        /// </summary>
        public class InfoAccount
        {
            public IconChar Icon { get; set; }
            /// <summary>
            /// Always set through the constructor, since it is the only constructor.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Both values are stored as given, with no checks on the name.
            /// </summary>
            public InfoAccount(IconChar icon, string name)
            {
                Icon = icon;
                Name = name;
            }
        }

        /// <summary>
        /// One money movement shown as source accounts on one side and destination accounts on the
        /// other; either side can hold several accounts, as in the settlement entries that list
        /// three sources or two destinations.
        /// </summary>
        public class InfoTransaction
        {
            public List<InfoAccount> From { get; set; }
            public List<InfoAccount> To { get; set; }

            public InfoTransaction()
            {
                // An initial capacity of 1 fits the most common case of one account per side; the
                // lists grow when more are added.
                From = new List<InfoAccount>(1);
                To = new List<InfoAccount>(1);
            }

            /// <summary>
            /// Returns the same instance so calls can be chained inside an object initializer;
            /// chaining appends, so calling it twice lists two sources in call order.
            /// </summary>
            public InfoTransaction AddFrom(IconChar icon, string name)
            {
                // Duplicates are not rejected; the bank transfer entry deliberately has the same
                // account kind on both sides.
                From.Add(new InfoAccount(icon, name));
                return this;
            }

            /// <summary>
            /// Same chaining as AddFrom but appends to the destination side.
            /// </summary>
            public InfoTransaction AddTo(IconChar icon, string name)
            {
                To.Add(new InfoAccount(icon, name));
                return this;
            }

        }

        /// <summary>
        /// One selectable wizard; the defaults let an entry leave out any member and still be
        /// displayed and opened without null checks.
        /// </summary>
        public class Option
        {
            public string Name { get; set; } = string.Empty;
            public string Image { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;
            /// <summary>
            /// The parameter is the navigation service supplied by OpenOption, and entries use it
            /// to navigate to their wizard view model.
            /// </summary>
            public Action<INavigationService> Action { get; set; } = _ => { };
            /// <summary>
            /// Evaluated only while the list is built, not when the option is opened, so a
            /// permission change after the page loads is not seen until the next navigation.
            /// </summary>
            public Func<bool> IsEnabled { get; set; } = () => true;
            /// <summary>
            /// An empty array means the option shows no money movement.
            /// </summary>
            public InfoTransaction[] InfoTransactions { get; set; } = Array.Empty<InfoTransaction>();

        }
    }

}
