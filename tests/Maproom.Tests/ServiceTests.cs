/*
 * Fills the tables and files that StandIn serves, then runs the permission builder, record
 * lookups, the package lookup, analytics calls, event storage, order sending and log setup. Each
 * check looks at what comes back or at what lands in StandIn.DataFolder. Checks that share a
 * folder, or the static MixpanelClient.Received list, tell their own entries apart by a fresh GUID
 * in the user key or address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Mixpanel;
using Newtonsoft.Json.Linq;
using SyviMex.Maproom;
using SyviMex.Maproom.Analytics;
using SyviMex.Maproom.Table;
using SyviMex.Maproom.Web;
using SyviMex.Maproom.WebOps;
using Xunit;

namespace Maproom.Tests
{
    /// <summary>The jobs whose servers are named in the code, reached through the stand-in (StandIn).</summary>
    public class ServiceTests
    {
        [Fact]
        public void TableServiceRecordsAreJoinedToEachAccountAndTheNewestPackageIsTaken()
        {
            // StandIn.Table writes each table as a JSON file under this base id, turning single
            // quotes into double quotes.
            const string permissionBase = "YOUR_AIRTABLE_PERMISSION_BASE_ID";
            StandIn.Table(permissionBase, "attribution", "[{'id':'at1','fields':{'text':'OSM contributors'}}]");
            StandIn.Table(permissionBase, "rasterprovider", "[{'id':'rp1','fields':{'name':'OSMmapnik','zoomlow':1,'zoomhigh':18,'isdem':false,'attribution':['at1']}},"
                + "{'id':'rp2','fields':{'name':'Mapbox terrain','zoomlow':1,'zoomhigh':15,'isdem':true}}]");
            StandIn.Table(permissionBase, "preset", "[{'id':'pr1','fields':{'name':'roads','tag':'highway'}}]");
            StandIn.Table(permissionBase, "projection", "[{'id':'pj1','fields':{'title':'UTM','projectionname':'utm','centralmeridian':3,'centralmeridian static':true}}]");
            StandIn.Table(permissionBase, "newlayer", "[{'id':'nl1','fields':{'name':'Buildings'}}]");
            StandIn.Table(permissionBase, "osmlimit", "[{'id':'ol1','fields':{'name':'small','maxedge':2000,'querytype':'box'}}]");
            // The account links records by id. Its rasterprovider list puts rp2 before rp1, and
            // the built permissions keep that order.
            StandIn.Table(permissionBase, "accounts", "[{'id':'ac1','fields':{'name':'pro','description':'Pro','rastersize':64,"
                + "'rasterprovider':['rp2','rp1'],'preset':['pr1'],'projection':['pj1'],'newlayer':['nl1'],'osmlimit':['ol1']}}]");
            // Packages are listed as releases 1, 3, 2, so picking the newest depends on the
            // release number, not on position.
            StandIn.Table("YOUR_AIRTABLE_BASE_ID", "Packages", "[{'id':'pk1','fields':{'package_id':'maproom-1','release':1,'url':'u1'}},"
                + "{'id':'pk3','fields':{'package_id':'maproom-3','release':3,'url':'u3'}},{'id':'pk2','fields':{'package_id':'maproom-2','release':2,'url':'u2'}}]");

            // Single asserts that exactly one account is built.
            Permissions pro = new PermissionsBuilder().BuildPermissionsList().Single();
            Assert.Equal(64, pro.rastersize);
            Assert.Equal(new[] { "Mapbox terrain", "OSMmapnik" }, pro.rasterprovider.Select(r => r.name));
            Assert.Equal("OSM contributors", pro.rasterprovider[1].attribution.Single().text);
            Assert.Equal("highway", pro.preset.Single().tag);
            Assert.Equal(3, pro.projection.Single().centralmeridian);
            Assert.True(pro.projection.Single().centralmeridianStatic);
            Assert.Equal(2000, pro.osmlimit.Single().maxedge);
            Assert.Equal("Buildings", pro.newlayer.Single().name);
            // rp2 has no attribution field and gets an empty list rather than null.
            Assert.Empty(pro.rasterprovider[0].attribution);

            Assert.Equal("roads", (string)Airtable.RetrieveRecordFields(permissionBase, "preset", "pr1", out bool failed)["fields"]["name"]);
            // A missing record id returns null and sets failed.
            Assert.Null(Airtable.RetrieveRecordFields(permissionBase, "preset", "pr9", out failed));
            Assert.True(failed);

            AppPackage app = Airtable.GetLatestPackage().Result;
            Assert.Equal("maproom-3", app.package_id);
            Assert.Equal(3, app.release);
        }

        [Fact]
        public void SubrecordIdsKeepTheirOrderDropUnknownIdsAndRepeatDuplicatesAndAMissingFieldGivesNone()
        {
            var presets = new List<preset> { new preset { id = "a", name = "roads" }, new preset { id = "b", name = "rivers" } };
            JToken record = JObject.Parse("{\"id\":\"acc\",\"fields\":{\"preset\":[\"b\",\"x\",\"a\",\"b\"]}}");
            // Ids are looked up one by one in order: b, then x, dropped as unknown, then a, then b
            // again.
            Assert.Equal(new[] { "rivers", "roads", "rivers" }, Airtable.MatchSubrecordIdsWithObjectFromlist("preset", record, presets).Select(p => p.name));
            // The record has no osmlimit field, so no items are returned.
            Assert.Empty(Airtable.MatchSubrecordIdsWithObjectFromlist("osmlimit", record, presets));
        }

        [Fact]
        public void AnalyticsReachTheClientWithTheUserkeyAsDistinctId()
        {
            var mixPanel = new MixPanel();
            // A fresh key in N format picks this check's messages out of the shared received list.
            string userkey = Guid.NewGuid().ToString("N");
            Assert.True(mixPanel.TrackEventStartApp(userkey, "Ann", 22, "HW1").Result);
            Assert.True(mixPanel.TrackEventPreset("roads", userkey, "Ann", 22, "HW1").Result);
            Assert.True(mixPanel.AddNewUser(userkey, "ann@mail.example", "NODE", "Ann", 22).Result);

            List<MixpanelMessage> mine;
            // Received is static and shared, so it is read under its lock.
            lock (MixpanelClient.Received) mine = MixpanelClient.Received.Where(m => userkey.Equals(m.DistinctId)).ToList();
            // AddNewUser's message has no event name, so its Event is null, and the messages come
            // in the order of the calls.
            Assert.Equal(new[] { "Start app", "Preset created", null }, mine.Select(m => m.Event));
            Assert.Equal("roads", mine[1].Properties["PresetName"]);
            Assert.Equal("ann@mail.example", mine[2].Properties["Email"]);

            SendResult bulk = mixPanel.AddNewUserBulk();
            Assert.True(bulk.Success);
            // Success and the total across all batches are checked, not how the items are split
            // between batches.
            Assert.Equal(163, bulk.SentBatches.Sum(b => b.Count));
        }

        [Fact]
        public void EventIsStoredWithTheUserkeyAndTheConnectionCheckSeesIt()
        {
            string folder = StandIn.DataFolder, userkey = Guid.NewGuid().ToString("N");
            // TriggerEvent returns the stored event as JSON text, with the user key in privatekey.
            JObject stored = JObject.Parse(Analytics.Events.TriggerEvent(userkey, "ann@mail.example", "NODE", "start_app_user"));
            Assert.Equal(userkey, (string)stored["privatekey"]);
            // The event ends up as text in events.jsonl in the data folder.
            Assert.Contains(userkey, File.ReadAllText(Path.Combine(folder, "events.jsonl")));

            string message;
            // The connection check returns true, with a message naming the TrackStartup_user
            // event.
            Assert.True(WebTools.CheckWebConnection(out message));
            Assert.Contains("TrackStartup_user", message);
        }

        [Fact]
        public void BuildingOrderCarriesItsKmlAsBase64AndFailsBeforeSendingWithoutIt()
        {
            // A missing KML file throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => NodeApi.SendCybercity3DOrder("me@mail.example", "you@mail.example", "missing.kml").GetAwaiter().GetResult());

            using (var folder = new TempFolder())
            {
                string orders = Path.Combine(StandIn.DataFolder, "orders");
                // A fresh address per run picks this check's order files out of the shared orders
                // folder.
                string kml = folder.Combine("building.kml"), emailTo = Guid.NewGuid().ToString("N") + "@mail.example";
                File.WriteAllText(kml, "<kml><Placemark/></kml>");
                NodeApi.SendCybercitySampleData(emailTo).GetAwaiter().GetResult();
                NodeApi.SendCybercity3DOrder("me@mail.example", emailTo, kml).GetAwaiter().GetResult();

                List<JObject> held = Directory.GetFiles(orders).Select(f => JObject.Parse(File.ReadAllText(f)))
                    .Where(o => (string)o["emailTo"] == emailTo).ToList();
                // The sample-data request and the order each leave one file. Only the order holds
                // a kml field, which is the file's bytes in Base64.
                Assert.Equal(2, held.Count);
                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(kml)), (string)held.Single(o => o["kml"] != null)["kml"]);
            }
        }

        [Fact]
        public void LogSetupWritesTheLogFile()
        {
            new Log().Setup();
            string marker = Guid.NewGuid().ToString();
            LogManager.GetLogger(typeof(ServiceTests)).Info(marker);
            // Takes the last RollingFileAppender in the repository as the one whose file is
            // checked.
            var appender = LogManager.GetRepository().GetAppenders().OfType<log4net.Appender.RollingFileAppender>().Last();
            string file = appender.File;
            // Closing flushes the appender and releases the file, so its text can be read.
            appender.Close();
            Assert.EndsWith("MaproomLog.txt", file);
            Assert.Contains(marker, File.ReadAllText(file));
        }
    }
}
