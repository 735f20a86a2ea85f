/*
 * Reports application usage to the Mixpanel service, and loads the Mixpanel client library from a
 * resource embedded in this assembly when the runtime cannot find it on disk. A static constructor
 * hooks the AppDomain's assembly-resolve event before any instance exists, and the loaded library
 * is cached in a static field for later requests. Each tracking method builds a fresh client from
 * the token field, sends one event or profile update keyed by the caller's user key with the
 * current UTC time, and returns the library's success flag. The bulk method sends a fixed list of
 * profile updates synchronously.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

using Mixpanel;

namespace SyviMex.Maproom.Analytics
{
    /// <summary>
    /// Every public method works on its own client, and the only shared state is the static cached
    /// assembly. Instances differ in nothing but their copy of the token, so one instance can be
    /// reused for any number of calls, or several can coexist.
    /// </summary>
    public class MixPanel
    {
        /// <summary>
        /// Project token handed to every client this class builds, so all events and profile
        /// updates from every method go to the project it names. As a non-static field with an
        /// initializer, each new instance starts with this same value, and nothing in the class
        /// assigns it afterwards.
        /// </summary>
        private string MixPanelToken = "YOUR_MIXPANEL_TOKEN";

        /// <summary>
        /// Constructing the first instance forces the static constructor to run beforehand, which
        /// is what registers the resolver. The instance itself needs no setup, because every method
        /// reads only the token.
        /// </summary>
        public MixPanel()
        {
        }

        /// <summary>
        /// Runs once per AppDomain, before the first instance is created. Every method that touches
        /// a Mixpanel type is an instance method, so the handler is registered before any of them
        /// can run.
        /// </summary>
        static MixPanel()
        {
            // Subscribing with += adds to whatever handlers the host or other libraries have
            // registered. Nothing here ever removes it, so it stays active for the life of the
            // AppDomain, and because the static constructor runs once it is added exactly once.
            System.AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
        }

        /// <summary>
        /// Holds the Mixpanel assembly after the first load from the embedded resource and is null
        /// until then. It is static, so all instances and threads see one copy, and once set it is
        /// never cleared.
        /// </summary>
        private static Assembly mixpanelAssembly;

        /// <summary>
        /// The runtime calls this only after its normal lookup has failed. It is subscribed on the
        /// whole AppDomain, so failed lookups from the host application and from other libraries
        /// reach it as well, not only lookups for Mixpanel. Only a request for Mixpanel is answered
        /// with the embedded image; every other name gets null. Any change to this method affects
        /// assembly loading for the entire host process, not just this class.
        /// </summary>
        private static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
        {
            // AssemblyName parses the full display name the runtime supplies, which can carry
            // version, culture and public key token parts, and .Name keeps only the simple name,
            // so any requested version of Mixpanel matches. The != test is an ordinal,
            // case-sensitive comparison, so a request spelled with other casing is not served.
            // Returning null leaves the request unanswered by this handler.
            if (new AssemblyName(args.Name).Name != "Mixpanel") return null;
            // Without this cache every failed lookup of Mixpanel would read and load the image
            // again. Each Assembly.Load of a byte array yields a separate assembly whose types do
            // not match those of an earlier load, so returning the cached instance keeps all
            // callers bound to one copy.
            if (mixpanelAssembly != null) return mixpanelAssembly;
            // The resource is looked up in the assembly that holds this code, by the exact
            // manifest name set just below. If no resource of that name exists,
            // GetManifestResourceStream returns null, and the Length access that follows throws a
            // NullReferenceException from inside the resolve handler.
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            ////Get the Name of the AssemblyFile
            var name = "Mixpanel.dll";
            ////Load form Embedded Resources - This Function is not called if the Assembly is in the Application Folder
            var resources = thisAssembly.GetManifestResourceStream(name);
            // The buffer is sized to the full stream length, so the whole embedded assembly is
            // held in memory at once before loading.
            var bytes = new byte[resources.Length];
            // Fills the buffer from offset zero, asking for exactly as many bytes as the stream's
            // Length reported when the buffer was sized.
            resources.Read(bytes, 0, bytes.Length);
            // Releases the resource stream once its bytes are copied. It has to come after the
            // read, since a disposed stream cannot be read, and from here on the load needs only
            // the byte array.
            resources.Dispose();
            // Assembly.Load on a byte array loads the image with no file path behind it. Code that
            // asks the Mixpanel assembly for its location or reads files beside it has no folder
            // to work from. It is loaded once and kept, so every later request gets the same one.
            mixpanelAssembly = System.Reflection.Assembly.Load(bytes);
            // The returned assembly satisfies the lookup that failed, so the runtime binds the
            // original Mixpanel reference to it. Later failed lookups stop at the cache check
            // above instead of loading again.
            return mixpanelAssembly;
        }

        // Create a preset
        public async Task<bool> TrackEventPreset(string presetName, string userkey, string name, int maproomVersion, string hwid)
        {
            // A client is created for each call from the token and dropped when the method ends,
            // so concurrent calls share no client state. Every event costs a new client object.
            IMixpanelClient client = new MixpanelClient(MixPanelToken);

            // TrackAsync sends one event named Preset created, and the anonymous object's property
            // names become its property keys. distinct_id ties the event to userkey, time stamps
            // it with the UTC moment this object is built rather than when the request reaches the
            // service, and HDID carries hwid. The await suspends until the library reports the
            // outcome, and any exception it throws surfaces from this method's task.
            bool trackResult = await client.TrackAsync("Preset created", new
            {
                distinct_id = userkey,
                time = DateTime.UtcNow,
                PresetName = presetName,
                UserName = name,
                MaproomVersion = maproomVersion,
                HDID = hwid
            });

            // The library's Boolean goes back unchanged. The method adds no retry or logging, so a
            // false result or an exception is for the caller to handle.
            return trackResult;

        }

        // Start the app
        public async Task<bool> TrackEventStartApp(string userkey, string name, int maproomVersion, string hwid)
        {
            // Same per-call client pattern as the preset method, so nothing carries over between
            // tracking calls.
            IMixpanelClient client = new MixpanelClient(MixPanelToken);

            // The property set matches the generic method's exactly, so TrackEventGeneric("Start
            // app", key, name, version, hwid) sends an equal event. Unlike the preset event, there
            // is no PresetName property.
            bool trackResult = await client.TrackAsync("Start app", new
            {
                distinct_id = userkey,
                time = DateTime.UtcNow,
                UserName = name,
                MaproomVersion = maproomVersion,
                HDID = hwid
            });

            // Returns the library's result as is, so callers get the same true/false contract as
            // from the other tracking methods.
            return trackResult;

        }

        // Generic event
        public async Task<bool> TrackEventGeneric(string eventName, string userkey, string name, int maproomVersion, string hwid)
        {
            // Builds its own client, so any event name can be sent without affecting other calls.
            IMixpanelClient client = new MixpanelClient(MixPanelToken);

            // The event name comes straight from the caller and is not checked, so an empty or
            // null name is passed to TrackAsync as given. Apart from the name, the properties
            // match those of the start-app event.
            bool trackResult = await client.TrackAsync(eventName, new
            {
                distinct_id = userkey,
                time = DateTime.UtcNow,
                UserName = name,
                MaproomVersion = maproomVersion,
                HDID = hwid
            });

            // No post-processing is done on the result, so false or an exception reaches the
            // caller unchanged.
            return trackResult;

        }

        // Add a new user
        public async Task<bool> AddNewUser(string userkey, string email, string nodelock, string name, int maproomVersion)
        {
            // A fresh client for each profile update, as in the event methods.
            IMixpanelClient client = new MixpanelClient(MixPanelToken);

            // PeopleSetAsync sets properties on the profile whose distinct id is userkey. A set
            // replaces earlier values under the same keys, so calling this again for the same key
            // overwrites Email, NodeLock, RealName and MaproomVersion and moves LastActive to the
            // current UTC time. mp_name_tag receives the key itself, not the name. Unlike the
            // event methods, no hardware id is sent here, only nodelock.
            bool trackResult = await client.PeopleSetAsync(userkey, new
            {
                mp_name_tag = userkey,
                Email = email,
                NodeLock = nodelock,
                RealName = name,
                LastActive = DateTime.UtcNow,
                MaproomVersion = maproomVersion
            });

            // The library's success flag for the profile update is returned unchanged.
            return trackResult;

        }

        /// <summary>
        /// Builds one profile-set message for each hard-coded record, prints the first test batch,
        /// then sends the whole list synchronously and returns the library's SendResult. It takes
        /// no parameters, so the uploaded data changes only by editing the records below. Because
        /// Send blocks, a call ties up the calling thread until sending finishes.
        /// </summary>
        public SendResult AddNewUserBulk()
        {
            // One client builds the messages, the test batches and the real send, so all three use
            // the same token.
            IMixpanelClient client = new MixpanelClient(MixPanelToken);
            // Messages keep the order in which they are added, and the list grows by one for each
            // Add below, ending at 163 entries.
            List<MixpanelMessage> mypropsList = new List<MixpanelMessage>();

            // The clock is read once, so every LastActive below shares one time of day, and only
            // year, month and day come from the literals. The constructor also drops t's
            // fractional second: if t is 14:05:09.734 UTC, each record gets 14:05:09.000 on its
            // own fixed day. Reading the clock once keeps that time identical across all records
            // instead of drifting while the list is built.
            var t = DateTime.UtcNow;

            // GetPeopleSetMessage only builds a message and sends nothing. This overload takes no
            // separate id, so the profile is identified by the distinct_id property inside the
            // object. mp_name_tag repeats distinct_id, as AddNewUser does with its key, and
            // DateTimeKind.Utc marks LastActive as UTC like the DateTime.UtcNow used elsewhere.
            // This is the first of 163 records.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "pqfrlivomy1zdh12xhdp31zjf243y5ofb",
                RealName = "Sample User 001",
                mp_name_tag = "pqfrlivomy1zdh12xhdp31zjf243y5ofb",
                Email = "user001@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 1, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Second record. NodeLock values differ in length across records and are stored
            // exactly as written, because nothing in this method checks their length or format.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "jfvbo2mvf35zv11i3sx3mwltvvnqlcwks",
                RealName = "Sample User 002",
                mp_name_tag = "jfvbo2mvf35zv11i3sx3mwltvvnqlcwks",
                Email = "user002@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Third record, with a NodeLock not used before. Profiles are identified by
            // distinct_id, so whether NodeLock values repeat has no effect on which profile a
            // message updates.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "pu5m1wh025rdhgudmtfxuwbgxvcrilwzm",
                RealName = "Sample User 003",
                mp_name_tag = "pu5m1wh025rdhgudmtfxuwbgxvcrilwzm",
                Email = "user003@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Fourth record and the last on the opening day. Its RealName, Email and NodeLock
            // reappear later in an entry with a different distinct_id, which becomes a separate
            // profile rather than an update of this one.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "i4dzltbx1tq50ap25j2vspp1ipixug3vo",
                RealName = "Sample User 004",
                mp_name_tag = "i4dzltbx1tq50ap25j2vspp1ipixug3vo",
                Email = "user004@mail.example",
                NodeLock = "BFEBFBFF000506E3",
                LastActive = new DateTime(2016, 1, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day literal advances here. Because LastActive combines these literals with t's
            // clock time, records on later days always get later LastActive values, whatever hour
            // t holds.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "jd4fvdnqbyb50ypywkblzoh0p35shhzjq",
                RealName = "Sample User 005",
                mp_name_tag = "jd4fvdnqbyb50ypywkblzoh0p35shhzjq",
                Email = "user005@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // NodeLock equals the one on the Sample User 003 record. Since the profile key is
            // distinct_id, sharing a NodeLock merges nothing.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "lmtci5zmldnsozuitauqgi1d5lym3d3p1",
                RealName = "Sample User 006",
                mp_name_tag = "lmtci5zmldnsozuitauqgi1d5lym3d3p1",
                Email = "user006@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Shares the first record's NodeLock, and again two separate profiles result.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "0bn1hzcr5upjqfnufefw20bggzpqtl4ct",
                RealName = "Sample User 007",
                mp_name_tag = "0bn1hzcr5upjqfnufefw20bggzpqtl4ct",
                Email = "user007@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 1, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Eighth record and the first use of this NodeLock in the list.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "kfw2hiozrueylewurzzcrtxtss5hrmbki",
                RealName = "Sample User 008",
                mp_name_tag = "kfw2hiozrueylewurzzcrtxtss5hrmbki",
                Email = "user008@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 1, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day literal advances, and this is a NodeLock not used earlier, in the longer
            // form.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "zqultohqirt3y3ncjxasi5fpmr4bdbmcg",
                RealName = "Sample User 009",
                mp_name_tag = "zqultohqirt3y3ncjxasi5fpmr4bdbmcg",
                Email = "user009@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 1, 20, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Tenth record, whose NodeLock matches the Sample User 005 record's.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "tgcl3nfa4bsdqgdpiunhl5ydgiqrj3g1b",
                RealName = "Sample User 010",
                mp_name_tag = "tgcl3nfa4bsdqgdpiunhl5ydgiqrj3g1b",
                Email = "user010@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 20, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First appearance of this NodeLock, which comes back later on the Sample User 064
            // record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "b1rxooo5jrskzossyy1jsqbyidoy4nprg",
                RealName = "Sample User 011",
                mp_name_tag = "b1rxooo5jrskzossyy1jsqbyidoy4nprg",
                Email = "user011@mail.example",
                NodeLock = "BFEBFBFF000106A4",
                LastActive = new DateTime(2016, 1, 20, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day literal advances. MaproomVersion is 22 here as in each record of this list,
            // unlike the single-user methods, where the caller passes the version.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ustuh31xlb4d1nbsrwzed5scv3nenfu4t",
                RealName = "Sample User 012",
                mp_name_tag = "ustuh31xlb4d1nbsrwzed5scv3nenfu4t",
                Email = "user012@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 21, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the previous record, so only the distinct_id keeps the two
            // profiles apart.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "os5pxwel5utheijogsyt5355us1she5jj",
                RealName = "Sample User 013",
                mp_name_tag = "os5pxwel5utheijogsyt5355us1she5jj",
                Email = "user013@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 21, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Fourteenth record and the first appearance of this longer NodeLock value, which
            // returns on later records.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "1iopi1i3ejmhzpk4w5foeymvnsbq1j1no",
                RealName = "Sample User 014",
                mp_name_tag = "1iopi1i3ejmhzpk4w5foeymvnsbq1j1no",
                Email = "user014@mail.example",
                NodeLock = "BFEBFBFF000306E4BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 1, 21, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Fifteenth record and the first use of this NodeLock, which recurs in many later
            // records.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "wexjondg3jgqascb2o1pgjzfwiyof20l0",
                RealName = "Sample User 015",
                mp_name_tag = "wexjondg3jgqascb2o1pgjzfwiyof20l0",
                Email = "user015@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 21, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // New day literal, and the NodeLock repeats the Sample User 009 value.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "xb4jxs55m3gihq0j5r4yib0gsz33jrgeh",
                RealName = "Sample User 016",
                mp_name_tag = "xb4jxs55m3gihq0j5r4yib0gsz33jrgeh",
                Email = "user016@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First use of this NodeLock, which returns on Sample User 124.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "0zkpkpmtonmjsubozmgmab1rl0jc4pcwo",
                RealName = "Sample User 017",
                mp_name_tag = "0zkpkpmtonmjsubozmgmab1rl0jc4pcwo",
                Email = "user017@mail.example",
                NodeLock = "178BFBFF00600F12",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Shares its NodeLock with Sample User 015, yet it is still a separate profile, keyed
            // by its own distinct_id.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "dshneycv1or0m11y4tkktn015cwyy1f32",
                RealName = "Sample User 018",
                mp_name_tag = "dshneycv1or0m11y4tkktn015cwyy1f32",
                Email = "user018@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Nineteenth record, with the same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "fw1h4wiqtyld5ppxlyxnvaczyhnzckb03",
                RealName = "Sample User 019",
                mp_name_tag = "fw1h4wiqtyld5ppxlyxnvaczyhnzckb03",
                Email = "user019@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Twentieth record. Its Email and NodeLock reappear two records later under the
            // RealName Sample User 020 2.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "nktamu4zq4dtzz4eccgg2yds31mjwkdhx",
                RealName = "Sample User 020",
                mp_name_tag = "nktamu4zq4dtzz4eccgg2yds31mjwkdhx",
                Email = "user020@mail.example",
                NodeLock = "BFEBFBFF000106A5",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Twenty-first record, with the same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "3spcafdr4j0gl2qqj5htwlksa3wgtktrb",
                RealName = "Sample User 021",
                mp_name_tag = "3spcafdr4j0gl2qqj5htwlksa3wgtktrb",
                Email = "user021@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Reuses the Email and NodeLock of the Sample User 020 record with a RealName ending
            // in 2 and its own distinct_id. The upload therefore writes a second, separate profile
            // carrying the same Email, since nothing here merges or deduplicates by Email.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "imc3apxgo0qomj4pde2a1svkg2utj1rap",
                RealName = "Sample User 020 2",
                mp_name_tag = "imc3apxgo0qomj4pde2a1svkg2utj1rap",
                Email = "user020@mail.example",
                NodeLock = "BFEBFBFF000106A5",
                LastActive = new DateTime(2016, 1, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // New day. RealName numbering resumes at 022 here, so RealName numbers are not a
            // reliable index into this list.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "pngbj4hdj2wr1ysnj5fii0zdipkbv52zx",
                RealName = "Sample User 022",
                mp_name_tag = "pngbj4hdj2wr1ysnj5fii0zdipkbv52zx",
                Email = "user022@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Its Email and RealName come back on a later record with a different NodeLock and a
            // later day.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "i5f0d1lfoitgbixhpfguh0kqu1ptdscu5",
                RealName = "Sample User 023",
                mp_name_tag = "i5f0d1lfoitgbixhpfguh0kqu1ptdscu5",
                Email = "user023@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003 and the same day as the two records before it.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ewsi13efnxhcuu2ehz0llwukgzzpdu0n3",
                RealName = "Sample User 024",
                mp_name_tag = "ewsi13efnxhcuu2ehz0llwukgzzpdu0n3",
                Email = "user024@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the previous record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "tp3ttn0dk0rwcqsiwkzsqtmhql2ykvqlr",
                RealName = "Sample User 025",
                mp_name_tag = "tp3ttn0dk0rwcqsiwkzsqtmhql2ykvqlr",
                Email = "user025@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Repeats the NodeLock shared by Sample User 020 and 020 2, making a third profile
            // that carries it.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "d2jcbd0szkbukr5ezpl00txdtocr3fm3t",
                RealName = "Sample User 026",
                mp_name_tag = "d2jcbd0szkbukr5ezpl00txdtocr3fm3t",
                Email = "user026@mail.example",
                NodeLock = "BFEBFBFF000106A5",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First use of a NodeLock that the next two records share as well.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "oxkhlzta4jnbns5u1vee4tlhzj3hlaqq3",
                RealName = "Sample User 027",
                mp_name_tag = "oxkhlzta4jnbns5u1vee4tlhzj3hlaqq3",
                Email = "user027@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 027, and again only distinct_id separates the profiles.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ugmnzxwvd5j5n2a51l1tps0uodhqesw4e",
                RealName = "Sample User 028",
                mp_name_tag = "ugmnzxwvd5j5n2a51l1tps0uodhqesw4e",
                Email = "user028@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 1, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances. This is the third consecutive record with this NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "3re24r5muwtwdcrlanro3iflbjluemvsm",
                RealName = "Sample User 029",
                mp_name_tag = "3re24r5muwtwdcrlanro3iflbjluemvsm",
                Email = "user029@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 1, 27, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Thirty-first record and the first appearance of this longer NodeLock value, which
            // several later records reuse.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "rsdjwmokpa3y2ug0ucckxrz3fkeieufie",
                RealName = "Sample User 030",
                mp_name_tag = "rsdjwmokpa3y2ug0ucckxrz3fkeieufie",
                Email = "user030@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 27, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "dfb3ojzdjj0yh4hc332vkoeycbmf1mpgj",
                RealName = "Sample User 031",
                mp_name_tag = "dfb3ojzdjj0yh4hc332vkoeycbmf1mpgj",
                Email = "user031@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 27, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First use of this NodeLock, which returns later on Sample User 094.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "rymfqsyqm0fow5yqsanhovvelwt51nrjv",
                RealName = "Sample User 032",
                mp_name_tag = "rymfqsyqm0fow5yqsanhovvelwt51nrjv",
                Email = "user032@mail.example",
                NodeLock = "BFEBFBFF000106E5",
                LastActive = new DateTime(2016, 1, 27, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 030.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "xw31oi453nezjvffdmdqn0l2nt4rayc1q",
                RealName = "Sample User 033",
                mp_name_tag = "xw31oi453nezjvffdmdqn0l2nt4rayc1q",
                Email = "user033@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 27, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // New day literal, and the third record with the Sample User 030 NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "cnroohhkhhcct1fageqtvkgf5kjuh12gu",
                RealName = "Sample User 034",
                mp_name_tag = "cnroohhkhhcct1fageqtvkgf5kjuh12gu",
                Email = "user034@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 1, 28, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "h40jnfq2wbfymm1vaxwrcvidiponz3f22",
                RealName = "Sample User 035",
                mp_name_tag = "h40jnfq2wbfymm1vaxwrcvidiponz3f22",
                Email = "user035@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 1, 28, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "quwc0d1dutmwbzrfenqkyjrma2mf5o4wl",
                RealName = "Sample User 036",
                mp_name_tag = "quwc0d1dutmwbzrfenqkyjrma2mf5o4wl",
                Email = "user036@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 28, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the record before.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "zaeaxxyzqrpzspsjoirtessa1huzddz43",
                RealName = "Sample User 037",
                mp_name_tag = "zaeaxxyzqrpzspsjoirtessa1huzddz43",
                Email = "user037@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 28, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "lpjestuzd1khugvqiskh5zuarxxmd5lsu",
                RealName = "Sample User 038",
                mp_name_tag = "lpjestuzd1khugvqiskh5zuarxxmd5lsu",
                Email = "user038@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 1, 28, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Fortieth record and the first appearance of this shorter NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "vwi3l5555nmbzxwkpckwqeuj03m4yovcz",
                RealName = "Sample User 039",
                mp_name_tag = "vwi3l5555nmbzxwkpckwqeuj03m4yovcz",
                Email = "user039@mail.example",
                NodeLock = "BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 1, 28, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 027.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "nd2tqyn3qc45ctxfrakeozlneaadehkm0",
                RealName = "Sample User 040",
                mp_name_tag = "nd2tqyn3qc45ctxfrakeozlneaadehkm0",
                Email = "user040@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 1, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same day and NodeLock as the previous record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "p1gquwyfpkitk4uozrc2nfqcwljpq0qj0",
                RealName = "Sample User 041",
                mp_name_tag = "p1gquwyfpkitk4uozrc2nfqcwljpq0qj0",
                Email = "user041@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 1, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Forty-third record and the first use of this NodeLock, which recurs on Sample User
            // 073, 101 and 123.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ncciihpt3ucdv1r15omve21ljq5srhd2s",
                RealName = "Sample User 042",
                mp_name_tag = "ncciihpt3ucdv1r15omve21ljq5srhd2s",
                Email = "user042@mail.example",
                NodeLock = "178BFBFF00600F20",
                LastActive = new DateTime(2016, 1, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "s4luxkreeahl40uqhba5z22xy2wljsodh",
                RealName = "Sample User 043",
                mp_name_tag = "s4luxkreeahl40uqhba5z22xy2wljsodh",
                Email = "user043@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 1, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The month literal advances and the day resets to 1. DateTime validates the
            // combination at construction, so each literal triple must form a real calendar day,
            // or the whole method throws before anything is sent.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "l4pk4e5w0gqum0oqorqge5trtwamud00v",
                RealName = "Sample User 044",
                mp_name_tag = "l4pk4e5w0gqum0oqorqge5trtwamud00v",
                Email = "user044@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 2, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 027.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "hnzrmpfxyxnt5qdnx0b4szdkqnu1lmsow",
                RealName = "Sample User 045",
                mp_name_tag = "hnzrmpfxyxnt5qdnx0b4szdkqnu1lmsow",
                Email = "user045@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 2, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 002.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "sf1b3hznc4mo1rofxpkhgecgcjr5tmzxm",
                RealName = "Sample User 046",
                mp_name_tag = "sf1b3hznc4mo1rofxpkhgecgcjr5tmzxm",
                Email = "user046@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 2, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "kka2fxxp4btdbraugaqv5uiwzq4laoyzy",
                RealName = "Sample User 047",
                mp_name_tag = "kka2fxxp4btdbraugaqv5uiwzq4laoyzy",
                Email = "user047@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "2yoimhtdxg1tj2u122tedigj3tbfqhj3n",
                RealName = "Sample User 048",
                mp_name_tag = "2yoimhtdxg1tj2u122tedigj3tbfqhj3n",
                Email = "user048@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 2, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Fiftieth message added. Its Email returns on the next record and once more much
            // later, giving three profiles with the same Email.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "cjow4wrnjzatmwmicdhd5j4qaejon2qbz",
                RealName = "Sample User 049",
                mp_name_tag = "cjow4wrnjzatmwmicdhd5j4qaejon2qbz",
                Email = "user049@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 2, 2, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Fifty-first message. It has the same Email as the record before but a different
            // NodeLock, a RealName suffix and its own distinct_id, so both land as separate
            // profiles.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "rmulyktrfobyjyckyfcyeeztmydwumwg5",
                RealName = "Sample User 049 2",
                mp_name_tag = "rmulyktrfobyjyckyfcyeeztmydwumwg5",
                Email = "user049@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 2, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 030.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "qavhyv3okz13pqbpe1ohogepximhzx31d",
                RealName = "Sample User 050",
                mp_name_tag = "qavhyv3okz13pqbpe1ohogepximhzx31d",
                Email = "user050@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 3, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 020.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "skwgxfpqfaoltfaflnjv2fb1xc534kdce",
                RealName = "Sample User 051",
                mp_name_tag = "skwgxfpqfaoltfaflnjv2fb1xc534kdce",
                Email = "user051@mail.example",
                NodeLock = "BFEBFBFF000106A5",
                LastActive = new DateTime(2016, 2, 3, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // New day, with the same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "eht4d2gjnfcd3hik0svdyya1f2lxaxf1y",
                RealName = "Sample User 052",
                mp_name_tag = "eht4d2gjnfcd3hik0svdyya1f2lxaxf1y",
                Email = "user052@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 2, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "eg4knoy33aeactoscoxg14nfvkyazmmc2",
                RealName = "Sample User 053",
                mp_name_tag = "eg4knoy33aeactoscoxg14nfvkyazmmc2",
                Email = "user053@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 2, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 052, two records back.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "u2y020svna1grwcf3rkflxosniwyyfgsw",
                RealName = "Sample User 054",
                mp_name_tag = "u2y020svna1grwcf3rkflxosniwyyfgsw",
                Email = "user054@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 2, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "hermd2buns4zl2tyy0v00puesqep1zqqb",
                RealName = "Sample User 055",
                mp_name_tag = "hermd2buns4zl2tyy0v00puesqep1zqqb",
                Email = "user055@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 2, 5, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ae2uwpdfqibqxye3tnbkr2ogbjjictybr",
                RealName = "Sample User 056",
                mp_name_tag = "ae2uwpdfqibqxye3tnbkr2ogbjjictybr",
                Email = "user056@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 5, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // New day, with the same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "fbknaqkxxa14ok3cxj1i354g21esd1eol",
                RealName = "Sample User 057",
                mp_name_tag = "fbknaqkxxa14ok3cxj1i354g21esd1eol",
                Email = "user057@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 2, 6, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 039.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ch4odivwkypq04sfuq403dsd5dzpgk4zj",
                RealName = "Sample User 058",
                mp_name_tag = "ch4odivwkypq04sfuq403dsd5dzpgk4zj",
                Email = "user058@mail.example",
                NodeLock = "BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 2, 6, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day jumps ahead several days. Nothing requires consecutive days, only a valid
            // day within the month.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "sjdej2yp1unul3jbzshuxrd1nlcex41ur",
                RealName = "Sample User 059",
                mp_name_tag = "sjdej2yp1unul3jbzshuxrd1nlcex41ur",
                Email = "user059@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 2, 9, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "vdimuynfggkrsomtxyq3fdi1vhdxd0vdh",
                RealName = "Sample User 060",
                mp_name_tag = "vdimuynfggkrsomtxyq3fdi1vhdxd0vdh",
                Email = "user060@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 2, 9, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 009.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "oulmh45ezecunemjkekd0mllyk1rvdrwp",
                RealName = "Sample User 061",
                mp_name_tag = "oulmh45ezecunemjkekd0mllyk1rvdrwp",
                Email = "user061@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 2, 9, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "uagiv4a0lotjk5p1xfdb1e110aotiech2",
                RealName = "Sample User 062",
                mp_name_tag = "uagiv4a0lotjk5p1xfdb1e110aotiech2",
                Email = "user062@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 2, 9, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "htzhtuifukgykecnq0kcjva1ia1u4nooa",
                RealName = "Sample User 063",
                mp_name_tag = "htzhtuifukgykecnq0kcjva1ia1u4nooa",
                Email = "user063@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 2, 9, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as first seen on Sample User 011.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "b2ph21ty54xax12t5uks3fwj0ls1myfoy",
                RealName = "Sample User 064",
                mp_name_tag = "b2ph21ty54xax12t5uks3fwj0ls1myfoy",
                Email = "user064@mail.example",
                NodeLock = "BFEBFBFF000106A4",
                LastActive = new DateTime(2016, 2, 9, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 039.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "v331nqxliqvu0actyc4t5w5y3pdb32yj1",
                RealName = "Sample User 065",
                mp_name_tag = "v331nqxliqvu0actyc4t5w5y3pdb32yj1",
                Email = "user065@mail.example",
                NodeLock = "BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 2, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "2p3rmbciiday0tckxsvje1ppm52xwfs54",
                RealName = "Sample User 066",
                mp_name_tag = "2p3rmbciiday0tckxsvje1ppm52xwfs54",
                Email = "user066@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 2, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // New day, with the same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "qcz2xfnanvoohiiy51m1hwrtiyimjnflv",
                RealName = "Sample User 067",
                mp_name_tag = "qcz2xfnanvoohiiy51m1hwrtiyimjnflv",
                Email = "user067@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 11, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Seventieth record, on a new day, with the same NodeLock as Sample User 027.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "nwgw5qpa0b51shgm3f3osnb41wq1b2uqd",
                RealName = "Sample User 068",
                mp_name_tag = "nwgw5qpa0b51shgm3f3osnb41wq1b2uqd",
                Email = "user068@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 2, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day jumps ahead, and the NodeLock matches Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "wddodwxuiyyisowsonvc3ff3154j541of",
                RealName = "Sample User 069",
                mp_name_tag = "wddodwxuiyyisowsonvc3ff3154j541of",
                Email = "user069@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 2, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "jsuxtd2hisfv0arbh3gt0jqxgr3bk5qkz",
                RealName = "Sample User 070",
                mp_name_tag = "jsuxtd2hisfv0arbh3gt0jqxgr3bk5qkz",
                Email = "user070@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 2, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First and only use of this NodeLock in the list.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "jmktfh2zmmjehon0vpccxq3xygvmjg35s",
                RealName = "Sample User 071",
                mp_name_tag = "jmktfh2zmmjehon0vpccxq3xygvmjg35s",
                Email = "user071@mail.example",
                NodeLock = "BFEBFBFF00040661",
                LastActive = new DateTime(2016, 2, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 002.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "x1jxfjsuqp1yilk51ijzu0bbtdk1edjwh",
                RealName = "Sample User 072",
                mp_name_tag = "x1jxfjsuqp1yilk51ijzu0bbtdk1edjwh",
                Email = "user072@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 2, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 042.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "nvhf13locygrem2mkxvm3xskhqdmqtx4e",
                RealName = "Sample User 073",
                mp_name_tag = "nvhf13locygrem2mkxvm3xskhqdmqtx4e",
                Email = "user073@mail.example",
                NodeLock = "178BFBFF00600F20",
                LastActive = new DateTime(2016, 2, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "r2ssnebqblu54fjb3nhonj1erfggkenc4",
                RealName = "Sample User 074",
                mp_name_tag = "r2ssnebqblu54fjb3nhonj1erfggkenc4",
                Email = "user074@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 039.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "o3iyemzchzpof1b5xqrzq0r4hdktisrvu",
                RealName = "Sample User 075",
                mp_name_tag = "o3iyemzchzpof1b5xqrzq0r4hdktisrvu",
                Email = "user075@mail.example",
                NodeLock = "BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "f1k5hfcex0w3haaojdhikivpysxmor4si",
                RealName = "Sample User 076",
                mp_name_tag = "f1k5hfcex0w3haaojdhikivpysxmor4si",
                Email = "user076@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 002.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "avcsswk0tki2erf2zs5l443nvhvd54300",
                RealName = "Sample User 077",
                mp_name_tag = "avcsswk0tki2erf2zs5l443nvhvd54300",
                Email = "user077@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 030.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "zhw5vqxvj4rmyxvxxdcz0ejeewmkswfgv",
                RealName = "Sample User 078",
                mp_name_tag = "zhw5vqxvj4rmyxvxxdcz0ejeewmkswfgv",
                Email = "user078@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "urzhaykerkmulwdfvd0dp2abjinimebpr",
                RealName = "Sample User 079",
                mp_name_tag = "urzhaykerkmulwdfvd0dp2abjinimebpr",
                Email = "user079@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 009.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "bixncotg0m2tdcbwfyqy5tkpjbjbqvrmb",
                RealName = "Sample User 080",
                mp_name_tag = "bixncotg0m2tdcbwfyqy5tkpjbjbqvrmb",
                Email = "user080@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record, and the last record on this day.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "rnpqsra3uzwich0tlf5x0ifi0wg2k55ta",
                RealName = "Sample User 081",
                mp_name_tag = "rnpqsra3uzwich0tlf5x0ifi0wg2k55ta",
                Email = "user081@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 2, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 004.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "muumap2hfxaxlawd5cojf23tlt0qzxq5w",
                RealName = "Sample User 082",
                mp_name_tag = "muumap2hfxaxlawd5cojf23tlt0qzxq5w",
                Email = "user082@mail.example",
                NodeLock = "BFEBFBFF000506E3",
                LastActive = new DateTime(2016, 2, 23, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Day 29 of month 2 is accepted only because the year literal is a leap year. The same
            // day in a non-leap year would make this DateTime constructor throw
            // ArgumentOutOfRangeException and end the method before any send.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "q3xyhav41v0a13bqfinw4ddy4o1esgoyr",
                RealName = "Sample User 083",
                mp_name_tag = "q3xyhav41v0a13bqfinw4ddy4o1esgoyr",
                Email = "user083@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 2, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The month advances to 3 with day 1, and the NodeLock matches Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "u3vyon3arcjpu4jee4lljcfqki543oms2",
                RealName = "Sample User 084",
                mp_name_tag = "u3vyon3arcjpu4jee4lljcfqki543oms2",
                Email = "user084@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "njnxoe1vatm4drsudhqg0naxeihmmbfoa",
                RealName = "Sample User 085",
                mp_name_tag = "njnxoe1vatm4drsudhqg0naxeihmmbfoa",
                Email = "user085@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 3, 1, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day jumps ahead, and the longer NodeLock matches Sample User 002.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "khqpk3fxspskfj0kvk5i1wlynawmuhmlo",
                RealName = "Sample User 086",
                mp_name_tag = "khqpk3fxspskfj0kvk5i1wlynawmuhmlo",
                Email = "user086@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "rc3y5rkq0idbwvlozihnqmkc30b0rt4hk",
                RealName = "Sample User 087",
                mp_name_tag = "rc3y5rkq0idbwvlozihnqmkc30b0rt4hk",
                Email = "user087@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Repeats the RealName and Email of the earlier Sample User 023 record with a
            // different NodeLock, a later day and a new distinct_id. A second profile with that
            // Email is written instead of the first being updated.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ee0c3xc14w5tabyp0rqydt4ubb2y0vzqg",
                RealName = "Sample User 023",
                mp_name_tag = "ee0c3xc14w5tabyp0rqydt4ubb2y0vzqg",
                Email = "user023@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the record before. RealName numbering resumes at 088 here.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "2shpcntdtdlqybwuhqyn0aenlxrfhsyio",
                RealName = "Sample User 088",
                mp_name_tag = "2shpcntdtdlqybwuhqyn0aenlxrfhsyio",
                Email = "user088@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 4, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "x2undpu1yaqkl2t1jkns45ubhlojyn1uv",
                RealName = "Sample User 089",
                mp_name_tag = "x2undpu1yaqkl2t1jkns45ubhlojyn1uv",
                Email = "user089@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 3, 5, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 014.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "0smdulyzkcfkimguzm3g0e4z0xdl1u4kp",
                RealName = "Sample User 090",
                mp_name_tag = "0smdulyzkcfkimguzm3g0e4z0xdl1u4kp",
                Email = "user090@mail.example",
                NodeLock = "BFEBFBFF000306E4BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 3, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "uo0limvr3rgw2dcdiod02dw0tzxutfbbz",
                RealName = "Sample User 091",
                mp_name_tag = "uo0limvr3rgw2dcdiod02dw0tzxutfbbz",
                Email = "user091@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 3, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 030.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "guvnazdusbbpwtbijuqbpiwnhtt5pqu4z",
                RealName = "Sample User 092",
                mp_name_tag = "guvnazdusbbpwtbijuqbpiwnhtt5pqu4z",
                Email = "user092@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 3, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the longer NodeLock matches Sample User 009.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ssjjrrh5wemjvoirgduyd5bjgfqsdswk5",
                RealName = "Sample User 093",
                mp_name_tag = "ssjjrrh5wemjvoirgduyd5bjgfqsdswk5",
                Email = "user093@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 3, 8, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as first seen on Sample User 032. This record's Email comes back on
            // the Sample User 094 Work record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "dfeoxog3pz4zu4z4w5avk11o1utbs3rtl",
                RealName = "Sample User 094",
                mp_name_tag = "dfeoxog3pz4zu4z4w5avk11o1utbs3rtl",
                Email = "user094@mail.example",
                NodeLock = "BFEBFBFF000106E5",
                LastActive = new DateTime(2016, 3, 8, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First use of this NodeLock, which recurs on Sample User 133.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "5aly0d2hskqgquono3ghstw4s5h1dprni",
                RealName = "Sample User 095",
                mp_name_tag = "5aly0d2hskqgquono3ghstw4s5h1dprni",
                Email = "user095@mail.example",
                NodeLock = "BFEBFBFF00010676",
                LastActive = new DateTime(2016, 3, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "bw0fdt4lqmsqhejo3ebpznvxp3vf52ulx",
                RealName = "Sample User 096",
                mp_name_tag = "bw0fdt4lqmsqhejo3ebpznvxp3vf52ulx",
                Email = "user096@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Hundredth message added, with the same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ivq3ttu4biogjaheboyl3mszdxesi5m44",
                RealName = "Sample User 097",
                mp_name_tag = "ivq3ttu4biogjaheboyl3mszdxesi5m44",
                Email = "user097@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "fpieedezcx5y40dyx5uhaqncy2bdukonf",
                RealName = "Sample User 098",
                mp_name_tag = "fpieedezcx5y40dyx5uhaqncy2bdukonf",
                Email = "user098@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same Email as Sample User 094, with a Work suffix on the RealName and a different
            // NodeLock. Its own distinct_id makes it a separate profile.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "i0g1ac4eiwedtqpulyabffj5puebtjqeo",
                RealName = "Sample User 094 Work",
                mp_name_tag = "i0g1ac4eiwedtqpulyabffj5puebtjqeo",
                Email = "user094@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 3, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 004.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "kluowenyf0aybskmmw25qs10qbflmtg0w",
                RealName = "Sample User 099",
                mp_name_tag = "kluowenyf0aybskmmw25qs10qbflmtg0w",
                Email = "user099@mail.example",
                NodeLock = "BFEBFBFF000506E3",
                LastActive = new DateTime(2016, 3, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "q10hcxvjdob1oseblucavvw34sgwqdnmf",
                RealName = "Sample User 100",
                mp_name_tag = "q10hcxvjdob1oseblucavvw34sgwqdnmf",
                Email = "user100@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 19, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 042.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "tr2ahunisnv04bhn34th5p4onugx4jq10",
                RealName = "Sample User 101",
                mp_name_tag = "tr2ahunisnv04bhn34th5p4onugx4jq10",
                Email = "user101@mail.example",
                NodeLock = "178BFBFF00600F20",
                LastActive = new DateTime(2016, 3, 21, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "kmlgtwigiy5kx4dft0omjmbmfpa4glmve",
                RealName = "Sample User 102",
                mp_name_tag = "kmlgtwigiy5kx4dft0omjmbmfpa4glmve",
                Email = "user102@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 3, 21, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "xnzsi4jjr3xbzxymbskr55o2uvj5t21lg",
                RealName = "Sample User 103",
                mp_name_tag = "xnzsi4jjr3xbzxymbskr55o2uvj5t21lg",
                Email = "user103@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 014. This record's RealName and Email return
            // four records later.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "2tmpqrfz03bnalctpr04k0mhh4s0vrqoo",
                RealName = "Sample User 104",
                mp_name_tag = "2tmpqrfz03bnalctpr04k0mhh4s0vrqoo",
                Email = "user104@mail.example",
                NodeLock = "BFEBFBFF000306E4BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 3, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Repeats the RealName, Email and NodeLock of the fourth record exactly, yet its
            // distinct_id is new. The service receives a second profile rather than an update,
            // because identical property values do not make messages merge.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "x04viadhtnta2ksqpkxbw5jyisppuvtgj",
                RealName = "Sample User 004",
                mp_name_tag = "x04viadhtnta2ksqpkxbw5jyisppuvtgj",
                Email = "user004@mail.example",
                NodeLock = "BFEBFBFF000506E3",
                LastActive = new DateTime(2016, 3, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "a1gbsapc4kcvo031v3eib1i1zo5zyzagn",
                RealName = "Sample User 105",
                mp_name_tag = "a1gbsapc4kcvo031v3eib1i1zo5zyzagn",
                Email = "user105@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "plg1h5vrwv3anb30umv10tsgqwj2rsfzo",
                RealName = "Sample User 106",
                mp_name_tag = "plg1h5vrwv3anb30umv10tsgqwj2rsfzo",
                Email = "user106@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Second record named Sample User 104. It shares the Email of the earlier one but has
            // a different NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "2iek1qcr2xmww5ooq3slym0bpjxprlqaz",
                RealName = "Sample User 104",
                mp_name_tag = "2iek1qcr2xmww5ooq3slym0bpjxprlqaz",
                Email = "user104@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "uod22dwlsbjkucknbc4eu2gevxw0njzok",
                RealName = "Sample User 107",
                mp_name_tag = "uod22dwlsbjkucknbc4eu2gevxw0njzok",
                Email = "user107@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ze5pyxwcqv32npa20sak1xs420uhscv3m",
                RealName = "Sample User 108",
                mp_name_tag = "ze5pyxwcqv32npa20sak1xs420uhscv3m",
                Email = "user108@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 002.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "qtymiatb21b2xxgbm40ar5r4pfvtusjpv",
                RealName = "Sample User 109",
                mp_name_tag = "qtymiatb21b2xxgbm40ar5r4pfvtusjpv",
                Email = "user109@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "35iefrh2emoingztewwun4nmge2jbtnod",
                RealName = "Sample User 110",
                mp_name_tag = "35iefrh2emoingztewwun4nmge2jbtnod",
                Email = "user110@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the record before.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "tukeohr2xnorxu3knw5w3qttuhcopllhz",
                RealName = "Sample User 111",
                mp_name_tag = "tukeohr2xnorxu3knw5w3qttuhcopllhz",
                Email = "user111@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "kpsvhsueneiiftmoxjteek3mxqtpb2d0i",
                RealName = "Sample User 112",
                mp_name_tag = "kpsvhsueneiiftmoxjteek3mxqtpb2d0i",
                Email = "user112@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 3, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances. Its RealName and Email reappear six records later with a different
            // NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "rohs04ee1ghmg2inzombm5patt04aqzmg",
                RealName = "Sample User 113",
                mp_name_tag = "rohs04ee1ghmg2inzombm5patt04aqzmg",
                Email = "user113@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 004.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "qb35xj5g0k21u1eakg2v3nabjrcnyruwq",
                RealName = "Sample User 114",
                mp_name_tag = "qb35xj5g0k21u1eakg2v3nabjrcnyruwq",
                Email = "user114@mail.example",
                NodeLock = "BFEBFBFF000506E3",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "f3bbmrud1dcg0i1y15k1ltcsevwzrkzid",
                RealName = "Sample User 115",
                mp_name_tag = "f3bbmrud1dcg0i1y15k1ltcsevwzrkzid",
                Email = "user115@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the record before.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "0ydznz4abi0ehtgebtzyrkmcdjqrbsiuu",
                RealName = "Sample User 116",
                mp_name_tag = "0ydznz4abi0ehtgebtzyrkmcdjqrbsiuu",
                Email = "user116@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "jdf22n2syawrazl5hrdcem4eniquui0kc",
                RealName = "Sample User 117",
                mp_name_tag = "jdf22n2syawrazl5hrdcem4eniquui0kc",
                Email = "user117@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "dkiipeovdjvtoh3qpl1oxcxlhzqtsqevf",
                RealName = "Sample User 118",
                mp_name_tag = "dkiipeovdjvtoh3qpl1oxcxlhzqtsqevf",
                Email = "user118@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Second record named Sample User 113. It has the same Email as the earlier one but a
            // different NodeLock and distinct_id.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "onwwpxxsvbb0hb5dmwhnzdd50rolxxaaw",
                RealName = "Sample User 113",
                mp_name_tag = "onwwpxxsvbb0hb5dmwhnzdd50rolxxaaw",
                Email = "user113@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 3, 29, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Third record carrying the Sample User 049 Email, after the plain one and the one
            // with the 2 suffix. Day 31 is valid for month 3, so the constructor accepts it.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "spli0gndfije44gcj3vbljvurh42vjq0o",
                RealName = "Sample User 049",
                mp_name_tag = "spli0gndfije44gcj3vbljvurh42vjq0o",
                Email = "user049@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 3, 31, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 009.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "zkwwjtrqs5c1bf4omghaa303ukwdlc3u0",
                RealName = "Sample User 119",
                mp_name_tag = "zkwwjtrqs5c1bf4omghaa303ukwdlc3u0",
                Email = "user119@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 3, 31, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First and only use of this NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "1qlzxefvv3b3nvv301ehg2rh0eddw3r4a",
                RealName = "Sample User 120",
                mp_name_tag = "1qlzxefvv3b3nvv301ehg2rh0eddw3r4a",
                Email = "user120@mail.example",
                NodeLock = "BFEBFBFF00040651",
                LastActive = new DateTime(2016, 3, 31, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "gina4wg2c1421vqx1qty5mudzfbxwbwih",
                RealName = "Sample User 121",
                mp_name_tag = "gina4wg2c1421vqx1qty5mudzfbxwbwih",
                Email = "user121@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 3, 31, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The month advances to 4, and the NodeLock matches Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "vysqnnhm2ksm4qzc5a2cim1xlxzawqewy",
                RealName = "Sample User 122",
                mp_name_tag = "vysqnnhm2ksm4qzc5a2cim1xlxzawqewy",
                Email = "user122@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 4, 5, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 042.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "a1u02vkzmjyrxmuhv0qtztsy2va1bld1n",
                RealName = "Sample User 123",
                mp_name_tag = "a1u02vkzmjyrxmuhv0qtztsy2va1bld1n",
                Email = "user123@mail.example",
                NodeLock = "178BFBFF00600F20",
                LastActive = new DateTime(2016, 4, 5, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 017.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "1linh22ek2eutfqruoxdhxxfma1yvf1q3",
                RealName = "Sample User 124",
                mp_name_tag = "1linh22ek2eutfqruoxdhxxfma1yvf1q3",
                Email = "user124@mail.example",
                NodeLock = "178BFBFF00600F12",
                LastActive = new DateTime(2016, 4, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 009.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "i1vnlqjgmum3glvotddw0vvxs3sixik05",
                RealName = "Sample User 125",
                mp_name_tag = "i1vnlqjgmum3glvotddw0vvxs3sixik05",
                Email = "user125@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 4, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "t214lng4ryh0worafelmmbptrbex3vawz",
                RealName = "Sample User 126",
                mp_name_tag = "t214lng4ryh0worafelmmbptrbex3vawz",
                Email = "user126@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 4, 8, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First and only use of this NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ilr13iwdx5n01fmdhecw2nfitjrrmd1s2",
                RealName = "Sample User 127",
                mp_name_tag = "ilr13iwdx5n01fmdhecw2nfitjrrmd1s2",
                Email = "user127@mail.example",
                NodeLock = "178BFBFF00100F43",
                LastActive = new DateTime(2016, 4, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "vrjxq2hrdx2v10oplwv3fvx1exbajqrvo",
                RealName = "Sample User 128",
                mp_name_tag = "vrjxq2hrdx2v10oplwv3fvx1exbajqrvo",
                Email = "user128@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 4, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the record before.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "xavtrvidemv2uldzhtbp2g55svjnfd0or",
                RealName = "Sample User 129",
                mp_name_tag = "xavtrvidemv2uldzhtbp2g55svjnfd0or",
                Email = "user129@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 4, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 005.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "wzuescmu5akep0yl2cl44kz5w1bt1romv",
                RealName = "Sample User 130",
                mp_name_tag = "wzuescmu5akep0yl2cl44kz5w1bt1romv",
                Email = "user130@mail.example",
                NodeLock = "BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 4, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 020.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "gbb4e32a33wubudnoie5i0bmtaomm3v1q",
                RealName = "Sample User 131",
                mp_name_tag = "gbb4e32a33wubudnoie5i0bmtaomm3v1q",
                Email = "user131@mail.example",
                NodeLock = "BFEBFBFF000106A5",
                LastActive = new DateTime(2016, 4, 15, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "szi5lvdg4r5dekjex0wpgbazrjhrszzb5",
                RealName = "Sample User 132",
                mp_name_tag = "szi5lvdg4r5dekjex0wpgbazrjhrszzb5",
                Email = "user132@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 4, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 095.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "p5zsdkz5omn34naielidqcclujx4lj2pa",
                RealName = "Sample User 133",
                mp_name_tag = "p5zsdkz5omn34naielidqcclujx4lj2pa",
                Email = "user133@mail.example",
                NodeLock = "BFEBFBFF00010676",
                LastActive = new DateTime(2016, 4, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as the first record.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "vqjn3raxsij30nt4ip1nzjgn52cbc5t0n",
                RealName = "Sample User 134",
                mp_name_tag = "vqjn3raxsij30nt4ip1nzjgn52cbc5t0n",
                Email = "user134@mail.example",
                NodeLock = "BFEBFBFF000206A7",
                LastActive = new DateTime(2016, 4, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "4hbhjy4vyzv1xefir1dd35qlzqbqx14h5",
                RealName = "Sample User 135",
                mp_name_tag = "4hbhjy4vyzv1xefir1dd35qlzqbqx14h5",
                Email = "user135@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 4, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock and day as the record before.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "jekj4mu040wou2t3adpz2qvz2a2hmqx3a",
                RealName = "Sample User 136",
                mp_name_tag = "jekj4mu040wou2t3adpz2qvz2a2hmqx3a",
                Email = "user136@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 4, 22, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First use of this NodeLock. It and this record's Email come back three records
            // later.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "ltlzvy5jtx2nxsjdfi3az3ziixxxwt5cl",
                RealName = "Sample User 137",
                mp_name_tag = "ltlzvy5jtx2nxsjdfi3az3ziixxxwt5cl",
                Email = "user137@mail.example",
                NodeLock = "0FABFBFF000206A7",
                LastActive = new DateTime(2016, 4, 24, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "c0plkfvsyp132lccplieugnrane2likhk",
                RealName = "Sample User 138",
                mp_name_tag = "c0plkfvsyp132lccplieugnrane2likhk",
                Email = "user138@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 4, 25, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "n1twmtphwm43qhbvxgigod4juj25yl4qi",
                RealName = "Sample User 139",
                mp_name_tag = "n1twmtphwm43qhbvxgigod4juj25yl4qi",
                Email = "user139@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 4, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Second Sample User 137 record. RealName, Email and NodeLock all match the earlier
            // one, but the distinct_id differs, so two profiles result.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "dfwojfnuzctco15mggo5rnxbyrkhpgvef",
                RealName = "Sample User 137",
                mp_name_tag = "dfwojfnuzctco15mggo5rnxbyrkhpgvef",
                Email = "user137@mail.example",
                NodeLock = "0FABFBFF000206A7",
                LastActive = new DateTime(2016, 4, 26, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The month advances to 5, and the NodeLock matches Sample User 008. Its RealName
            // returns later with a different Email.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "zx4ig1jbk3ulgbjyoo5h1c102um2ir3om",
                RealName = "Sample User 140",
                mp_name_tag = "zx4ig1jbk3ulgbjyoo5h1c102um2ir3om",
                Email = "user140@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 5, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Hundred-fiftieth message added, with the same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "g1ibk4axpuuwufx1gknnmk0dxwtlwwcxt",
                RealName = "Sample User 141",
                mp_name_tag = "g1ibk4axpuuwufx1gknnmk0dxwtlwwcxt",
                Email = "user141@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 5, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 003.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "kguhrkfj1rgtz12dx3fsk5cfd1askdyjg",
                RealName = "Sample User 142",
                mp_name_tag = "kguhrkfj1rgtz12dx3fsk5cfd1askdyjg",
                Email = "user142@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 5, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "4sxsmmrpwwle5s1fyg00ivthoaqazh2dw",
                RealName = "Sample User 143",
                mp_name_tag = "4sxsmmrpwwle5s1fyg00ivthoaqazh2dw",
                Email = "user143@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 5, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "swmdua31mlwmoqp0wt13ohxagm33cmytl",
                RealName = "Sample User 144",
                mp_name_tag = "swmdua31mlwmoqp0wt13ohxagm33cmytl",
                Email = "user144@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 5, 7, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the longer NodeLock matches Sample User 030.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "yjwcvrogned004hbr0di3zs2tzhen1su3",
                RealName = "Sample User 145",
                mp_name_tag = "yjwcvrogned004hbr0di3zs2tzhen1su3",
                Email = "user145@mail.example",
                NodeLock = "BFEBFBFF000206D7BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 5, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // First and only use of this NodeLock.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "mhkqxwz1ow0ddyugxubrvuu5kaujbxtjr",
                RealName = "Sample User 146",
                mp_name_tag = "mhkqxwz1ow0ddyugxubrvuu5kaujbxtjr",
                Email = "user146@mail.example",
                NodeLock = "BFEBFBFF000206D6",
                LastActive = new DateTime(2016, 5, 10, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same RealName and NodeLock as the earlier Sample User 140 record, but with its own
            // Email and distinct_id. It is written as a second, independent profile.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "a0qa5yo14t21slzfmc4qddykz0eizgzlu",
                RealName = "Sample User 140",
                mp_name_tag = "a0qa5yo14t21slzfmc4qddykz0eizgzlu",
                Email = "user140b@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 5, 11, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the longer NodeLock matches Sample User 014.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "wghqjwa3ol2fpwuqow2krqtcponthghcj",
                RealName = "Sample User 147",
                mp_name_tag = "wghqjwa3ol2fpwuqow2krqtcponthghcj",
                Email = "user147@mail.example",
                NodeLock = "BFEBFBFF000306E4BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 5, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 015.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "tqbufdu25xub2doqnpysfy1zjcywot1ho",
                RealName = "Sample User 148",
                mp_name_tag = "tqbufdu25xub2doqnpysfy1zjcywot1ho",
                Email = "user148@mail.example",
                NodeLock = "BFEBFBFF000206D7",
                LastActive = new DateTime(2016, 5, 12, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the NodeLock matches Sample User 008.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "5bzdxt1vzir1roijvywodhmpam5fww2lu",
                RealName = "Sample User 149",
                mp_name_tag = "5bzdxt1vzir1roijvywodhmpam5fww2lu",
                Email = "user149@mail.example",
                NodeLock = "BFEBFBFF000306A9",
                LastActive = new DateTime(2016, 5, 13, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same NodeLock as Sample User 027.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "pinv5i1ac3ckjsat43elsfsueahjlrji0",
                RealName = "Sample User 150",
                mp_name_tag = "pinv5i1ac3ckjsat43elsfsueahjlrji0",
                Email = "user150@mail.example",
                NodeLock = "BFEBFBFF000306E4",
                LastActive = new DateTime(2016, 5, 13, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // The day advances, and the longer NodeLock matches Sample User 009.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "1yplr0ukysldnar3ridbkm0anbjc4posw",
                RealName = "Sample User 151",
                mp_name_tag = "1yplr0ukysldnar3ridbkm0anbjc4posw",
                Email = "user151@mail.example",
                NodeLock = "BFEBFBFF000206C2BFEBFBFF000206C2",
                LastActive = new DateTime(2016, 5, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Same longer NodeLock as Sample User 002.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "5djbm4sytwmghamy0xrdpijznrdrsybey",
                RealName = "Sample User 152",
                mp_name_tag = "5djbm4sytwmghamy0xrdpijznrdrsybey",
                Email = "user152@mail.example",
                NodeLock = "BFEBFBFF000306F2BFEBFBFF000306F2",
                LastActive = new DateTime(2016, 5, 17, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));
            // Last of the 163 records, with the latest LastActive in the list. Nothing is sent
            // until the statements after it run, so an exception anywhere while building leaves
            // the service untouched.
            mypropsList.Add(client.GetPeopleSetMessage(new
            {
                distinct_id = "qay30ix3qdeviwxbipmylec3xogrxndd0",
                RealName = "Sample User 153",
                mp_name_tag = "qay30ix3qdeviwxbipmylec3xogrxndd0",
                Email = "user153@mail.example",
                NodeLock = "BFEBFBFF000306C3",
                LastActive = new DateTime(2016, 5, 18, t.Hour, t.Minute, t.Second, DateTimeKind.Utc),
                MaproomVersion = 22
            }));

            // SendTest only prepares the batched requests and sends nothing. The service's batch
            // endpoint accepts at most 50 messages per request, so these 163 messages are split
            // into four batches of 50, 50, 50 and 13. batches[0] is only the first batch. Inspect the
            // other elements to see the rest of what will go out.
            var batches = client.SendTest(mypropsList);
            // Indexing [0] needs at least one batch, which the full list provides. This writes
            // only that batch object's ToString text to standard output and confirms nothing about
            // delivery.
            Console.WriteLine(batches[0].ToString());

            // Send uses the same list the test batches were built from, and nothing changes it in
            // between, so the printed batch matches what Send is given. The call is synchronous
            // and blocks this thread until sending finishes.
            SendResult sendResult = client.Send(mypropsList);

            // The SendResult is returned without inspection, so whether the profiles arrived is
            // for the caller to read from it.
            return sendResult;

        }

    }
}
