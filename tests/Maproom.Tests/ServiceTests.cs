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
    /// <summary>The jobs whose servers are named in the code and are out of reach here.</summary>
    public class ServiceTests
    {
        [Fact]
        public void TableServiceOutOfReachGivesNoPermissionListAndEmptyPackages()
        {
            Assert.Null(new PermissionsBuilder().BuildPermissionsList());
            AppPackage app = Airtable.GetLatestPackage().Result;
            Assert.Null(app.url);
            Assert.Equal(0, Airtable.GetLatestPermissionSet().Result.release);
        }

        [Fact]
        public void SubrecordIdsKeepTheirOrderDropUnknownIdsAndRepeatDuplicates()
        {
            var presets = new List<preset> { new preset { id = "a", name = "roads" }, new preset { id = "b", name = "rivers" } };
            JToken record = JObject.Parse("{\"id\":\"acc\",\"fields\":{\"preset\":[\"b\",\"x\",\"a\",\"b\"]}}");
            Assert.Equal(new[] { "rivers", "roads", "rivers" }, Airtable.MatchSubrecordIdsWithObjectFromlist("preset", record, presets).Select(p => p.name));
            Assert.ThrowsAny<Exception>(() => Airtable.MatchSubrecordIdsWithObjectFromlist("osmlimit", record, presets));
        }

        [Fact]
        public void AnalyticsReachTheClientWithTheUserkeyAsDistinctId()
        {
            var mixPanel = new MixPanel();
            string userkey = Guid.NewGuid().ToString("N");
            Assert.True(mixPanel.TrackEventStartApp(userkey, "Ann", 22, "HW1").Result);
            Assert.True(mixPanel.TrackEventPreset("roads", userkey, "Ann", 22, "HW1").Result);
            Assert.True(mixPanel.AddNewUser(userkey, "ann@mail.example", "NODE", "Ann", 22).Result);

            List<MixpanelMessage> mine;
            lock (MixpanelClient.Received) mine = MixpanelClient.Received.Where(m => userkey.Equals(m.DistinctId)).ToList();
            Assert.Equal(new[] { "Start app", "Preset created", null }, mine.Select(m => m.Event));
            Assert.Equal("roads", mine[1].Properties["PresetName"]);
            Assert.Equal("ann@mail.example", mine[2].Properties["Email"]);

            SendResult bulk = mixPanel.AddNewUserBulk();
            Assert.True(bulk.Success);
            Assert.Equal(163, bulk.SentBatches.Sum(b => b.Count));
        }

        [Fact]
        public void EventsAndConnectionCheckReportTheirFailureAsText()
        {
            Assert.StartsWith("Couldn't store analytics", Analytics.Events.TriggerEvent("key", "ann@mail.example", "NODE", "start_app_user"));
            string message;
            Assert.False(WebTools.CheckWebConnection(out message));
            Assert.NotEqual("", message);
        }

        [Fact]
        public void BuildingOrderWithoutItsKmlFailsBeforeSending()
        {
            Assert.Throws<FileNotFoundException>(() => NodeApi.SendCybercity3DOrder("me@mail.example", "you@mail.example", "missing.kml").GetAwaiter().GetResult());
            Assert.ThrowsAny<Exception>(() => NodeApi.SendCybercitySampleData("you@mail.example").GetAwaiter().GetResult());
        }

        [Fact]
        public void LogSetupWritesTheLogFile()
        {
            new Log().Setup();
            string marker = Guid.NewGuid().ToString();
            LogManager.GetLogger(typeof(ServiceTests)).Info(marker);
            var appender = LogManager.GetRepository().GetAppenders().OfType<log4net.Appender.RollingFileAppender>().Last();
            string file = appender.File;
            appender.Close();
            Assert.EndsWith("MaproomLog.txt", file);
            Assert.Contains(marker, File.ReadAllText(file));
        }
    }
}
