/*
 * Tests the licence side against servers that refuse or don't exist. Every licence and trial call
 * ends in a refusal, and a refused user is issued a free licence with permissions from the
 * highest-release package served locally. Permission packages are cached per release and recorded
 * in a dirty file. A written licence file decrypts only with password plus node lock, and key
 * administration reports refusals.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using SyviMex.Maproom;
using SyviMex.Maproom.License;
using SyviMex.Maproom.Table;
using Xunit;

namespace Maproom.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Two account sets: "free" with raster size 4 and one provider, and "pro" with 64 and two
        /// providers, one of them marked as DEM.
        /// </summary>
        private const string PermissionSets = "[{\"id\":\"rec1\",\"accountname\":\"free\",\"description\":\"Free\",\"rastersize\":4,\"rasterprovider\":[{\"id\":\"rp1\",\"name\":\"OSMmapnik\",\"zoomhigh\":18}]},"
            + "{\"id\":\"rec2\",\"accountname\":\"pro\",\"rastersize\":64,\"rasterprovider\":[{\"id\":\"rp1\",\"name\":\"OSMmapnik\"},{\"id\":\"rp2\",\"name\":\"Mapbox terrain\",\"isdem\":true}]}]";

        // The permission file is encrypted with the library's own Crypto and password literal.
        public static byte[] EncryptedPermissionSets()
        {
            return new Crypto().Encrypt(PermissionSets, "<PERMISSIONS_PASSWORD>");
        }

        [Fact]
        public void LicenceAndTrialAreRefusedWhateverIsAsked()
        {
            using (var folder = new TempFolder())
            {
                var manager = new LicenseManager(folder.Path);
                Assert.Equal(0, manager.Status());

                Action[] attempts =
                {
                    manager.VerifyLicense, () => manager.ActivateLicense("AAAA-BBBB-CCCC-DDDD", "1"), manager.ActivateTrial,
                    manager.VerifyTrial, manager.DeactivateLicense, manager.GetLicenseKey, manager.GetTrialId
                };
                foreach (Action attempt in attempts)
                {
                    attempt();
                    // No licence server is reachable, so each call, whatever it asks, leaves a
                    // nonzero status and the same label.
                    Assert.NotEqual(0, manager.Status());
                    Assert.Contains("No licence server answered", manager.StatusLabel);
                }
                Assert.Null(manager.GetLicenseType());
                Assert.Null(manager.GetLicenseMetadata("type"));
                Assert.Null(manager.LicenseKey);
                manager.IsLicenseExpired();
                Assert.True(manager.IsExpired);
                Assert.True(manager.GetTrialDaysLeft() < 0);
            }
        }

        [Fact]
        public void RefusedUserGetsAFreeLicenceWithTheNewerPermissionSetTheTableServiceNames()
        {
            using (var folder = new TempFolder())
            using (var server = new LocalServer(r => Tuple.Create(200, EncryptedPermissionSets())))
            {
                // Registers two package rows for the table service, releases 1 and 2, both
                // pointing at this server, which returns the encrypted sets for any path.
                StandIn.Table("YOUR_AIRTABLE_BASE_ID", "Permissionsets_64", "[{'id':'ps1','fields':{'permissionset_id':'set-1','release':1,'url':'" + server.Url + "old.pms'}},"
                    + "{'id':'ps2','fields':{'permissionset_id':'set-2','release':2,'url':'" + server.Url + "sets.pms'}}]");
                var manager = new LicenseManager(folder.Path);
                manager.VerifyLicense();
                var user = new User();
                string message = "";

                // Status is nonzero after the refused verification, so BuildUser is told the
                // licence is not valid.
                manager.BuildUser(user, folder.Path, manager.Status() == 0, ref message);

                Assert.Equal("free", user.license.accounttype);
                Assert.Null(user.license.email);
                Assert.Equal("free", user.permissions.accountname);
                Assert.Equal(4, user.permissions.rastersize);
                Assert.Equal(new[] { "OSMmapnik" }, user.permissions.rasterprovider.Select(r => r.name));
                Assert.Contains("Issued a free license.", message);
                // The package of release 2 is chosen over release 1. Its number is stored in the
                // folder's dirty.json, and the downloaded file is saved as
                // AllEncryptedPermissionSet.pms.
                Assert.Equal("set-2", user.permissionPackage.permissionset_id);
                Assert.Equal(2, new dirty(folder.Combine("dirty.json")).permissionsRelease);
                Assert.True(File.Exists(folder.Combine("AllEncryptedPermissionSet.pms")));
            }
        }

        [Fact]
        public void NewerPermissionPackageIsDownloadedOnceAndRecordedInTheDirtyFile()
        {
            using (var folder = new TempFolder())
            using (var server = new LocalServer(r => r.Url.AbsolutePath == "/sets.pms"
                ? Tuple.Create(200, EncryptedPermissionSets())
                : Tuple.Create(200, new byte[64])))
            {
                string path = folder.Combine("AllEncryptedPermissionSet.pms"), dirtyPath = folder.Combine("cache", "dirty.json");
                var builder = new PermissionsBuilder();
                var package = new PermissionPackage { release = 7, url = server.Url + "sets.pms" };

                // The first call downloads release 7, saves it at path and records 7 in the dirty
                // file under cache.
                Permissions pro = builder.GetPermissionSet(path, "pro", new dirty(dirtyPath), package);
                Assert.Equal(new[] { "OSMmapnik", "Mapbox terrain" }, pro.rasterprovider.Select(r => r.name));
                Assert.Equal(7, new dirty(dirtyPath).permissionsRelease);

                // Same release again: the dirty record read back says the cache is current.
                Assert.Equal(64, builder.GetPermissionSet(path, "pro", new dirty(dirtyPath), package).rastersize);
                Assert.Equal(1, server.Requests);
                // An account name absent from the sets gives null.
                Assert.Null(builder.GetPermissionSet(path, "enterprise", new dirty(dirtyPath), package));

                // A newer release that does not decrypt gives no permissions.
                Assert.Null(builder.GetPermissionSet(path, "pro", new dirty(dirtyPath), new PermissionPackage { release = 8, url = server.Url + "broken" }));
            }
        }

        [Fact]
        public void LicenceFileDecryptsOnlyWithPasswordAndNodelock()
        {
            using (var folder = new TempFolder())
            {
                var methods = new LicenseMethods { rootfolder = folder.Combine("licences") };
                string path = methods.BuildLicense("ann@mail.example", "BFEBFBFF000306C3", "pro", new DateTime(2026, 3, 4, 14, 45, 0), "Ann", "KEY-1", "secret");
                // The file is named from the name argument and placed inside rootfolder, which
                // exists afterwards since the file is read back below.
                Assert.Equal(Path.Combine(folder.Path, "licences", "Maproom_license_Ann.lic"), path);

                bool success;
                // The key is the password followed by the node-lock id; the password alone fails
                // on the same bytes.
                string xml = new Crypto().Decrypt(File.ReadAllBytes(path), "secretBFEBFBFF000306C3", out success);
                Assert.True(success);
                var document = new XmlDocument();
                document.LoadXml(xml);
                Assert.Equal("ann@mail.example", document.SelectSingleNode("//parameter[@name='email']/value").InnerText);
                // The start time keeps its hour as an attribute of a datetime element.
                Assert.Equal("14", document.SelectSingleNode("//parameter[@name='start_date']/value/datetime/@hour").Value);

                new Crypto().Decrypt(File.ReadAllBytes(path), "secret", out success);
                Assert.False(success);
            }
        }

        [Fact]
        public void ProductKeyAdministrationEndsInTheServersRefusal()
        {
            // The key administration calls use these static settings. No server answers, so each
            // call reports a refusal.
            CryplexApiExtensions.ApiKey = "api key";
            CryplexApiExtensions.VersionId = "version";
            Assert.Contains("\"success\": false", CryplexApiExtensions.GenerateSingleKey("2027-01-01", "ann@mail.example"));
            Assert.StartsWith("ann@mail.example: {\"success\": false", CryplexApiExtensions.FindKeyByEmail("ann@mail.example"));
            // Revoking and deleting both end in the same "nothing found" reply for that email.
            Assert.Equal("ann@mail.example: nothing found", CryplexApiExtensions.RevokeKeyByEmail("ann@mail.example"));
            Assert.Equal("ann@mail.example: nothing found", CryplexApiExtensions.DeleteKeyByEmail("ann@mail.example"));
            string response;
            Assert.False(CryplexApiExtensions.UpdateDateOnKey("AAAA-BBBB", "2028-01-01", out response));
            Assert.Contains("No licence server answered", response);

            // The release service's stand-in, started here, refuses too: its reply names no release.
            Assert.NotNull(StandIn.DataFolder);
            Assert.Null(new WebApi().GetLatestRelease("AAAA-BBBB").version);
            Assert.Throws<AggregateException>(() => new WebApi().ListReleases());
        }
    }
}
