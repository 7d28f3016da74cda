/*
 * Checks, on each test database engine, that connecting builds the schema and that running the
 * migrations and seed again over an existing database still succeeds and leaves a single
 * AdjustmentsAccount. It also checks that the licence check fails both when no licence file exists
 * and when one holds arbitrary text.
 */
using Velvelio.App.Models;
using Velvelio.App.Services;
using Velvelio.App.Services.Licence;
using Velvelio.Licencing;
using Xunit;

namespace Velvelio.Tests.App
{
    public class MigrationTests
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void ConnectCreatesTheDatabaseAndMigrationsAndSeedRerun(string engine)
        {
            using var app = new TestApp();
            var connectionService = app.Connect(engine);

            // On every connect the migrations and the seed run again over what is there.
            Assert.True(connectionService.TryToRunMigrations(out var e), e?.ToString());
            // The second run goes over tables that already exist. The single AdjustmentsAccount
            // asserted below shows that rerunning the seed does not insert a duplicate.
            Assert.True(connectionService.TryToRunMigrations(out e), e?.ToString());

            Assert.Equal("6.0.0", SharedValue.GetClientMinVersion());
            Assert.Single(Account.Where(nameof(Account.Type), AccountType.AdjustmentsAccount).Get());
        }

        [Fact]
        public void LicenceFilesAreRefusedAndNoFileIsMissing()
        {
            using var app = new TestApp();
            var licenceService = app.Get<LicenceService>();

            Assert.False(licenceService.CheckLicence());
            Assert.Equal(VelvelioLicenceStatus.Missing, licenceService.GetLicence().Status);

            // Any non-empty text will do here. The assertions only require a status other than Ok
            // and other than Missing, so this separates a file that is present but refused from an
            // absent one.
            File.WriteAllText(licenceService.LicencePath, "cualquier contenido");
            Assert.False(licenceService.CheckLicence());
            Assert.NotEqual(VelvelioLicenceStatus.Ok, licenceService.GetLicence().Status);
            Assert.NotEqual(VelvelioLicenceStatus.Missing, licenceService.GetLicence().Status);
        }
    }
}
