/*
 * Checks the configuration list pages against known data. For each page it checks the item count
 * and the names, then the related rows a list carries and the paging of a list. It also checks
 * that a list shows items created or edited from it. Names reads any page through dynamic, taking
 * ModelsList entries and casting each item's Model to IHasName, so one helper serves every typed
 * page.
 */
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Forms;
using Xunit;

namespace Velvelio.Tests.Config
{
    public class ConfigListsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void EachConfigurationListShowsWhatExistsAndPages(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            var supplier = Supplier.CreateNewModel("Registro Automotor", SettlementPeriod.Monthly, 0);
            new Product { Name = "Formulario 08", SupplierId = supplier.Id, Stock = 5 }.Save();
            new Competence { Name = "Automotor" }.Save();
            new Competence { Name = "Motovehículos" }.Save();
            new OperationKind { Name = "Transferencia" }.Save();
            new Bank { Name = "Banco Nación", AccountId = Account.CreateAccount(AccountType.BankAccount, "Banco Nación").Id }.Save();
            Expense.CreateNewModel("Alquiler", "", "");
            PaymentMethod.CreateNewModel("Tarjeta", 0);
            // A payment method is created and then deleted, so the payment methods list is shown
            // to leave deleted records out.
            var deleted = PaymentMethod.CreateNewModel("Cheque", 0);
            deleted.DeleteCascade();

            // The test creates no users, workstations or cash registers, so those three entries
            // expect what is already present after StartMain.
            var expected = new Dictionary<Type, string[]>
            {
                [typeof(ConfigUsersViewModel)] = new[] { Auth.User().Name },
                [typeof(ConfigWorkstationsViewModel)] = new[] { "Caja de pruebas" },
                [typeof(ConfigCashRegistersViewModel)] = new[] { "Caja principal" },
                [typeof(ConfigProductsViewModel)] = new[] { "Formulario 08" },
                [typeof(ConfigCompetencesViewModel)] = new[] { "Automotor", "Motovehículos" },
                [typeof(ConfigOperationKindsViewModel)] = new[] { "Transferencia" },
                [typeof(ConfigBanksViewModel)] = new[] { "Banco Nación" },
                [typeof(ConfigExpensesViewModel)] = new[] { "Alquiler" },
                [typeof(ConfigPaymentMethodsViewModel)] = new[] { "Tarjeta" },
                [typeof(ConfigSuppliersViewModel)] = new[] { "Registro Automotor" },
            };
            var config = app.Main.Navigate<ConfigIndexViewModel>();
            foreach (var (pageType, names) in expected)
            {
                // Pages are switched by selecting their navbar item. CurrentPage is then read as
                // the page for that item.
                config.CurrentItem = config.NavbarItems.Single(i => i.IsForPage(pageType));
                var page = config.CurrentPage;
                // The pages have different types, so TotalItems is read through dynamic and cast
                // to long before it is compared with the expected name count.
                Assert.Equal(names.Length, (long)((dynamic)page).TotalItems);
                // Names are compared in order, so each list must come back in the order of its
                // expected array, for example "Automotor" before "Motovehículos".
                Assert.Equal(names, Names(page));
            }

            // The product list carries each product's supplier; the user list each user's registers.
            var products = (ConfigProductsViewModel)app.OpenConfig<ConfigProductsViewModel>();
            Assert.Equal("Registro Automotor", products.ModelsList[0].Model.Supplier.Name);
            var users = (ConfigUsersViewModel)app.OpenConfig<ConfigUsersViewModel>();
            Assert.Equal("Caja principal", users.ModelsList[0].Model.AssignedCashRegisters[0].CashRegister.Name);

            var competences = (ConfigCompetencesViewModel)app.OpenConfig<ConfigCompetencesViewModel>();
            // With one item per page, the two competences give TotalPages 2, and each page holds a
            // single name.
            competences.ItemsPerPage = 1;
            Assert.Equal(2, competences.TotalPages);
            var first = Names(competences).Single();
            competences.CurrentPage = 2;
            // Sorting the two names makes the check hold whichever competence is listed first.
            Assert.Equal(new[] { "Automotor", "Motovehículos" }, new[] { first, Names(competences).Single() }.Order());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AListShowsWhatWasJustCreatedOrEditedFromIt(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            var competences = (ConfigCompetencesViewModel)app.OpenConfig<ConfigCompetencesViewModel>();

            // The new form opens in the selected tab, which is where the test picks it up.
            competences.CreateModelCommand.Execute(null);
            var form = (CompetenceFormViewModel)app.Main.SelectedTab.Page;
            form.Name = "Automotor";
            form.SaveCommand.Execute(null);
            Assert.Equal(new[] { "Automotor" }, Names(competences));

            competences.EditCommand.Execute(competences.ModelsList.Single());
            form = (CompetenceFormViewModel)app.Main.SelectedTab.Page;
            form.Name = "Motos";
            form.SaveCommand.Execute(null);
            // After an edit is saved, the selected tab shows the configuration index again. The
            // list already shows the new name without being reopened.
            Assert.IsType<ConfigIndexViewModel>(app.Main.SelectedTab.Page);
            Assert.Equal(new[] { "Motos" }, Names(competences));
        }

        private static string[] Names(object page)
        {
            return ((IEnumerable<dynamic>)((dynamic)page).ModelsList).Select(item => ((IHasName)item.Model).Name).ToArray();
        }
    }
}
