/*
 * Runs two theories once per engine from TestDatabases.Engines, each on its own TestApp whose main
 * window navigates to details view models given a model. The first theory seeds one row of each
 * configurable entity and opens every details page through Open, which checks the title and that
 * editing is allowed. It then deletes a payment method, a supplier and a cash register, and checks
 * what goes with each. The second theory checks that deletion and editing are refused by role or
 * by a negative confirmation answer.
 */
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Details;
using Velvelio.Database.Eloquent;
using Xunit;

namespace Velvelio.Tests.Config
{
    public class DetailsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DetailsOpenAndDeleteCascadesToTheAccounts(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            // CreateNewModel gives the supplier and the payment method the accounts checked after
            // deletion; the other entities are built and saved directly.
            var supplier = Supplier.CreateNewModel("Registro Automotor", SettlementPeriod.Monthly, 0);
            var product = new Product { Name = "Formulario 08", SupplierId = supplier.Id };
            product.Save();
            var method = PaymentMethod.CreateNewModel("Tarjeta", 0);
            // The account is created first so its Id is set on the bank before the bank is saved.
            var bank = new Bank { Name = "Banco Nación", AccountId = Account.CreateAccount(AccountType.BankAccount, "Banco Nación").Id };
            bank.Save();
            var client = new Client { Name = "Juan Pérez" };
            client.Save();
            var competence = new Competence { Name = "Automotor" };
            competence.Save();
            var kind = new OperationKind { Name = "Transferencia" };
            kind.Save();

            Open<BankDetailsViewModel, Bank>(app, bank, "Banco: Banco Nación");
            Open<ClientDetailsViewModel, Client>(app, client, "Cliente: Juan Pérez");
            Open<CompetenceDetailsViewModel, Competence>(app, competence, "Competencia: Automotor");
            Open<OperationKindDetailsViewModel, OperationKind>(app, kind, "Tipo de Trámite: Transferencia");
            Open<ProductDetailsViewModel, Product>(app, product, "Producto: Formulario 08");
            Open<UserDetailsViewModel, User>(app, Auth.User(), "Operador: " + Auth.User().Name);
            Open<WorkstationDetailsViewModel, Workstation>(app, app.RegisterWorkstation(), "Puesto: Caja de pruebas");
            // Open returns the view model, so DeleteCommand runs on the page that was just opened
            // and checked.
            Open<PaymentMethodDetailsViewModel, PaymentMethod>(app, method, "Método de pago: Tarjeta").DeleteCommand.Execute(null);
            Open<SupplierDetailsViewModel, Supplier>(app, supplier, "Organismo: Registro Automotor").DeleteCommand.Execute(null);

            Assert.Null(PaymentMethod.Find(method.Id));
            Assert.Null(Account.Find(method.AccountId));
            Assert.Null(Account.Find(method.FeesAccountId));
            // Deleting the supplier also removes its account and the product linked to it by
            // SupplierId, while the payment method takes both its account and its fees account
            // with it.
            Assert.Null(Supplier.Find(supplier.Id));
            Assert.Null(Account.Find(supplier.AccountId));
            Assert.Null(Product.Find(product.Id));
            // The selection ends on the workstation page, the last one opened before the two
            // deleted pages.
            Assert.IsType<WorkstationDetailsViewModel>(app.Main.SelectedTab.Page);

            // A cash register is deleted from its list, with its account and its assignments.
            var register = CashRegister.NewQuery().First();
            var registers = (ConfigCashRegistersViewModel)app.OpenConfig<ConfigCashRegistersViewModel>();
            registers.DeleteCommand.Execute(registers.ModelsList.Single());
            Assert.Empty(registers.ModelsList);
            Assert.Null(Account.Find(register.CashAccountId));
            Assert.Equal(0, AssignedCashRegister.NewQuery().Count<int>());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void DeleteIsRefusedWherePolicyOrTheUserSaysNo(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            var admin = Auth.User();
            var competence = new Competence { Name = "Automotor" };
            competence.Save();

            // The logged-in administrator's own user page can't be deleted, though Open showed it
            // can be edited.
            Assert.False(app.Main.Navigate<UserDetailsViewModel>(admin).DeleteCommand.CanExecute(null));
            // With a negative answer the competence survives and its details page stays selected.
            app.Dialogs.Answer = false;
            var details = app.Main.Navigate<CompetenceDetailsViewModel>(competence);
            details.DeleteCommand.Execute(null);
            Assert.NotNull(Competence.Find(competence.Id));
            Assert.Same(details, app.Main.SelectedTab.Page);

            // Logged in again as a cashier, back in the main window.
            app.LogIn(UserRole.Cashier);
            // After LogIn the test sends StartupCompletedMessage itself on
            // WeakReferenceMessenger.Default before navigating as the cashier.
            WeakReferenceMessenger.Default.Send(new StartupCompletedMessage());
            details = app.Main.Navigate<CompetenceDetailsViewModel>(competence);
            Assert.False(details.DeleteCommand.CanExecute(null));
            Assert.False(details.OpenEditPageCommand.CanExecute(null));
            // A cashier may edit its own user page but not the administrator's.
            Assert.True(app.Main.Navigate<UserDetailsViewModel>(Auth.User()).OpenEditPageCommand.CanExecute(null));
            Assert.False(app.Main.Navigate<UserDetailsViewModel>(admin).OpenEditPageCommand.CanExecute(null));
        }

        /// <summary>
        /// Navigates to the details page of the model, checks its title and that editing is
        /// allowed, and returns the page for further calls such as DeleteCommand.
        /// </summary>
        private static TDetails Open<TDetails, TModel>(TestApp app, TModel model, string title)
            where TDetails : BaseDetailsViewModel<TModel> where TModel : Model<TModel>, new()
        {
            var details = app.Main.Navigate<TDetails>(model);
            Assert.Equal(title, details.Title);
            Assert.True(details.OpenEditPageCommand.CanExecute(null));
            return details;
        }
    }
}
