/*
 * Tests the licence pages of the startup window. The first test loads a file that fails the
 * signature check and sees it refused and not copied. Placing the same file in the licence path
 * then leads to the invalid-licence page. The second test posts the trial request form to an
 * HttpListener on a free loopback port, reached through the endpoint environment variable. Answer
 * replies with a chosen status and parses the form-encoded body so each field can be compared. The
 * variable is restored in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Web;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Startup;
using Velvelio.Licencing;
using Xunit;

namespace Velvelio.Tests.Startup
{
    public class LicenceScreenTests
    {
        [Fact]
        public void NoLicenceWelcomesAChosenFileIsRefusedAndAnInstalledOneShowsItsErrorCode()
        {
            using var app = new TestApp();
            var welcome = Assert.IsType<LicenceWelcomeViewModel>(app.Startup.CurrentPage);

            welcome.LoadLicenceCommand.Execute(null);
            var load = Assert.IsType<LicenceLoadViewModel>(app.Startup.CurrentPage);
            app.Dialogs.FilePath = Path.Combine(app.Folder, "elegida.lic");
            File.WriteAllText(app.Dialogs.FilePath, "licencia sin firma válida");
            load.LoadLicenceCommand.Execute(null);

            // The expected message carries both the enum's name and its integer value, in the form
            // "Name (number)".
            var code = $"Código de error: InvalidSignature ({(int)VelvelioLicenceStatus.InvalidSignature})";
            var shown = Assert.Single(app.Dialogs.Shown);
            Assert.Equal("error", shown.Kind);
            Assert.Contains("La licencia que seleccionó es inválida", shown.Message);
            Assert.Contains(code, shown.Message);
            Assert.Same(load, app.Startup.CurrentPage);
            var licenceService = app.Get<LicenceService>();
            // A refused file must not be copied to the licence path.
            Assert.False(File.Exists(licenceService.LicencePath));

            // A file in place that fails the check (the App timer rechecks it) leads to the
            // invalid-licence page with its code once the start reruns.
            File.Copy(app.Dialogs.FilePath, licenceService.LicencePath);
            app.AppViewModel.CheckLicence();
            load.CancelCommand.Execute(null);
            var invalid = Assert.IsType<LicenceInvalidViewModel>(app.Startup.CurrentPage);
            Assert.Contains(code, invalid.Message);
        }

        [Fact]
        public async Task RequestFormPostsItsFieldsToTheEndpointAndRefusesAnEmptyEmail()
        {
            using var app = new TestApp();
            ((LicenceWelcomeViewModel)app.Startup.CurrentPage).RequestTrialLicenceCommand.Execute(null);
            var request = Assert.IsType<LicenceRequestViewModel>(app.Startup.CurrentPage);
            request.Name = "Juana Pérez";
            request.Phone = "351 555 0000";
            request.Business = "Kiosco Juana";

            var port = FreeLoopbackPort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var previous = Environment.GetEnvironmentVariable("ZENROVEL_CONTACT_FORM_ENDPOINT");
            Environment.SetEnvironmentVariable("ZENROVEL_CONTACT_FORM_ENDPOINT", $"http://127.0.0.1:{port}/licencias");
            try
            {
                var received = listener.GetContextAsync();
                await request.SendCommand.ExecuteAsync(null);
                Assert.NotEmpty(request.GetErrors(nameof(request.Email)));
                Assert.False(received.IsCompleted);

                request.Email = "juana@example.com";

                // A refused post shows an error and keeps the form open.
                var sending = request.SendCommand.ExecuteAsync(null);
                await Answer(received, 500);
                await sending;
                Assert.Equal(("error", "Error al enviar el formulario"), (app.Dialogs.Shown.Last().Kind, app.Dialogs.Shown.Last().Title));
                Assert.Same(request, app.Startup.CurrentPage);

                // A listener context is used once, so the second post needs a new GetContextAsync.
                received = listener.GetContextAsync();
                sending = request.SendCommand.ExecuteAsync(null);
                var (context, fields) = await Answer(received, 200);
                await sending;

                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("/licencias", context.Request.Url.AbsolutePath);
                // The licence kind is Trial because the form was opened by the trial command. The
                // device id must match the one the licensing library computes for this machine.
                Assert.Equal(("Juana Pérez", "351 555 0000", "juana@example.com", "Kiosco Juana", "Trial", VelvelioLicenceService.GetDeviceId()),
                    (fields["name"], fields["phone"], fields["email"], fields["business"], fields["licence_kind"], fields["device_id"]));
                Assert.Equal("success", app.Dialogs.Shown.Last().Kind);
                Assert.IsType<LicenceWelcomeViewModel>(app.Startup.CurrentPage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZENROVEL_CONTACT_FORM_ENDPOINT", previous);
            }
        }

        private static async Task<(HttpListenerContext, System.Collections.Specialized.NameValueCollection)> Answer(Task<HttpListenerContext> received, int status)
        {
            // Waits at most 10 seconds for the request, so a send that never arrives fails the
            // test instead of hanging it.
            Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(10))));
            var context = await received;
            // The body is read before replying; closing the response sends the status code and
            // lets SendCommand finish.
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            context.Response.StatusCode = status;
            context.Response.Close();
            // ParseQueryString decodes the URL-encoded form body into name/value pairs such as
            // name, email and device_id.
            return (context, HttpUtility.ParseQueryString(body));
        }

        private static int FreeLoopbackPort()
        {
            // Port 0 lets the system choose a free port. The probe is stopped before returning so
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
