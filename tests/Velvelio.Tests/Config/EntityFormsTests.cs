/*
 * Drives create and edit forms through Pages.SaveForm, which navigates to a form (a null model
 * means a new one), runs the fill action, executes SaveCommand and returns the model from the
 * Saved event. The first theory checks how the client, product, operation kind, competence and
 * workstation forms store their fields. The second checks that a blank name is refused. The third
 * checks how user forms set passwords and roles and keep an administrator. Each theory runs per
 * engine on its own TestApp.
 */
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.App.ViewModels.Forms;
using Xunit;

namespace Velvelio.Tests.Config
{
    public class EntityFormsTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void NameFormsCreateAndEditTheirEntity(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);

            var client = app.SaveForm<ClientFormViewModel, Client>(null, f =>
            {
                // The padded name is stored trimmed and the blank City is stored as null, as the
                // assert below shows.
                f.Name = " Juan Pérez ";
                f.Cuit = "20-12345678-9";
                f.Phone = "381 4223344";
                f.Email = "juan@example.com";
                f.City = " ";
                f.Mobile = "";
            });
            // Editing only Address keeps the fields saved before; Find then reads the stored row
            // rather than the returned instance.
            app.SaveForm<ClientFormViewModel, Client>(client, f => f.Address = "Laprida 100");
            client = Client.Find(client.Id);
            Assert.Equal(("Juan Pérez", "20-12345678-9", "381 4223344", "juan@example.com", null, "Laprida 100"),
                (client.Name, client.Cuit, client.Phone, client.Email, client.City, client.Address));

            // The supplier exists before the form opens, so SuppliersList holds it as its single
            // entry.
            var supplier = Supplier.CreateNewModel("Registro Automotor", SettlementPeriod.Monthly, 0);
            var product = app.SaveForm<ProductFormViewModel, Product>(null, f =>
            {
                f.Name = "Formulario 08";
                f.Supplier = f.SuppliersList.Single();
                f.WithStock = true;
                f.Stock = 10;
            });
            Assert.Equal((supplier.Id, (int?)10), (Product.Find(product.Id).SupplierId, Product.Find(product.Id).Stock));
            // Setting WithoutStock on edit clears the stored Stock to null, where WithStock with
            // 10 had stored 10.
            app.SaveForm<ProductFormViewModel, Product>(product, f => f.WithoutStock = true);
            Assert.Null(Product.Find(product.Id).Stock);

            var kind = app.SaveForm<OperationKindFormViewModel, OperationKind>(null, f => f.Name = "Transferencia");
            app.SaveForm<OperationKindFormViewModel, OperationKind>(kind, f => f.Name = "Alta");
            var competence = app.SaveForm<CompetenceFormViewModel, Competence>(null, f => f.Name = "Automotor");
            app.SaveForm<CompetenceFormViewModel, Competence>(competence, f => f.Name = "Motos");
            // The workstation is registered by the app, not created by a form; editing its name
            // leaves HostName as registered.
            var workstation = app.RegisterWorkstation();
            app.SaveForm<WorkstationFormViewModel, Workstation>(workstation, f => f.Name = "Mostrador");
            Assert.Equal(("Alta", "Motos", "Mostrador", workstation.HostName),
                (OperationKind.Find(kind.Id).Name, Competence.Find(competence.Id).Name, Workstation.Find(workstation.Id).Name, Workstation.Find(workstation.Id).HostName));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void AnEmptyNameIsRefusedAndTheFormStaysOpen(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);

            var form = app.Main.Navigate<CompetenceFormViewModel>();
            form.Name = "   ";
            // A name made of spaces counts as empty: the Name error is set, the form stays the
            // selected tab and no competence row is written.
            form.SaveCommand.Execute(null);

            Assert.Equal("El campo Nombre es requerido", form.GetErrors(nameof(form.Name)).Single().ErrorMessage);
            Assert.Same(form, app.Main.SelectedTab.Page);
            Assert.Equal(0, Competence.NewQuery().Count<int>());
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void UserFormsHashPasswordsSetRolesAndKeepAnAdministrator(string engine)
        {
            using var app = new TestApp();
            app.StartMain(engine);
            var admin = Auth.User();

            // A new user's form starts with a generated password it accepts.
            string generated = null;
            var cashier = app.SaveForm<UserFormViewModel, User>(null, f =>
            {
                // The generated password is three runs of at least four lowercase letters joined
                // by dots, such as abcd.efgh.ijkl.
                Assert.Matches(@"^[a-z]{4,}\.[a-z]{4,}\.[a-z]{4,}$", f.Password);
                generated = f.Password;
                f.Name = "Operador";
            });
            // With no role chosen the new user is saved as a cashier, and the generated password
            // verifies through Auth.VerifyPassword.
            Assert.Equal(UserRole.Cashier, User.Find(cashier.Id).Role);
            Assert.True(Auth.VerifyPassword(User.Find(cashier.Id), generated));

            // The only administrator can't be demoted.
            var form = app.Main.Navigate<UserFormViewModel>(admin);
            // While the admin is the only administrator, saving it as Supervisor sets a Role error
            // and leaves the stored role Admin.
            form.Role = RoleViewModel.Find(UserRole.Supervisor);
            form.SaveCommand.Execute(null);
            Assert.NotEmpty(form.GetErrors(nameof(form.Role)));
            Assert.Equal(UserRole.Admin, User.Find(admin.Id).Role);

            // Once another administrator exists, the first one can be demoted; an empty password keeps
            // the stored one, and GeneratePasswordCommand gives a new one the form accepts.
            app.SaveForm<UserFormViewModel, User>(cashier, f => f.Role = RoleViewModel.Find(UserRole.Admin));
            Assert.True(Auth.VerifyPassword(User.Find(cashier.Id), generated));
            app.SaveForm<UserFormViewModel, User>(admin, f =>
            {
                f.Role = RoleViewModel.Find(UserRole.Supervisor);
                f.GeneratePasswordCommand.Execute(null);
                generated = f.Password;
            });
            Assert.Equal(UserRole.Supervisor, User.Find(admin.Id).Role);
            Assert.True(Auth.VerifyPassword(User.Find(admin.Id), generated));

            // My profile edits the logged-in user.
            var profile = app.Main.Navigate<UserProfileFormViewModel>();
            profile.Name = "Nuevo nombre";
            profile.Password = "otraclave123";
            profile.PasswordConfirm = "otraclave123";
            profile.SaveCommand.Execute(null);
            Assert.Equal("Nuevo nombre", User.Find(admin.Id).Name);
            Assert.True(Auth.VerifyPassword(User.Find(admin.Id), "otraclave123"));
        }
    }
}
