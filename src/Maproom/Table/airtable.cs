/*
 * Reads configuration tables from the Airtable REST API with bearer-key HttpWebRequests and maps
 * each returned record onto a typed object. The GetList_ methods build one list per table.
 * Linked-record fields arrive as arrays of record ids, which MatchSubrecordIdsWithObjectFromlist
 * resolves against lists loaded earlier. GetList_attribution must therefore run before
 * GetList_rasterprovider, and the rasterprovider, preset, projection, newlayer and osmlimit lists
 * before GetList_permissions. Two async methods fetch the highest-release record from the Packages
 * and Permissionsets_64 tables. Web failures come back as null lists, error text or empty objects
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace SyviMex.Maproom.Table
{
    public static class Airtable
    {
        /// <summary>
        /// Root of every request URL; the base id and table name are appended after it.
        /// </summary>
        private static string airtableHost = "https://api.airtable.com/v0";
        /// <summary>
        /// Base id used only by the package and permission-set lookups.
        /// </summary>
        private static string airtableBase = "YOUR_AIRTABLE_BASE_ID";
        /// <summary>
        /// Base id used by GetRecords, and so by every GetList_ method.
        /// </summary>
        private static string airtableBasePermissionBuilder = "YOUR_AIRTABLE_PERMISSION_BASE_ID";
        private static string airtableApiKey = "YOUR_AIRTABLE_API_KEY";


        /// <summary>
        /// Sets a 20-second timeout and the bearer Authorization header. Assigning
        /// ServicePointManager.SecurityProtocol changes the TLS versions for every later connection
        /// in the process, not just this request.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(string method, string requestUrl)
        {
            var theRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
            theRequest.Method = method;
            theRequest.Timeout = 20000;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            theRequest.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + airtableApiKey);

            return theRequest;
        }

        /// <summary>
        /// hasexception starts true and is cleared only after the whole body is read. On a
        /// WebException the exception message is returned in place of the body, so callers must
        /// test the flag before parsing JSON. Closing e.Response releases the connection.
        /// Exceptions of other types propagate.
        /// </summary>
        public static string ReadResponse(HttpWebRequest theRequest, out bool hasexception)
        {
            string theResponseString = "";
            hasexception = true;
            try
            {
                using (var httpResponse = (HttpWebResponse)theRequest.GetResponse())
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    theResponseString = streamReader.ReadToEnd();
                }
                hasexception = false;
            }
            catch (WebException e)
            {
                theResponseString = e.Message;
                e.Response?.Close();
            }
            return theResponseString;
        }

        /// <summary>
        /// Adds one fields[]=name pair per field, joined by "&amp;". For example, {"name","tag"} on
        /// table preset gives "/preset?fields[]=name&amp;fields[]=tag". An empty array sends no
        /// query string; a null array throws.
        /// </summary>
        public static string ListRecords(string baseId, string tableName, string[] fields, out bool hasexception)
        {
            var requestUrl = airtableHost + "/" + baseId + "/" + tableName;
            if (fields.Length > 0)
            {
                requestUrl += "?";
                for (var f = 0; f < fields.Length; f++)
                {
                    requestUrl += "fields[]=" + fields[f] ;
                    if (f < fields.Length - 1)
                    {
                        requestUrl += "&";
                    }
                }
            }

            var httpWebRequest = CreateWebRequest("GET", requestUrl);
            return ReadResponse(httpWebRequest, out hasexception);
        }

        /// <summary>
        /// Returns the whole parsed record, including its id, not only the fields object, or null
        /// when the request failed.
        /// </summary>
        public static JToken RetrieveRecordFields(string baseId, string tableName, string recordId, out bool hasexception)
        {
            var requestUrl = airtableHost + "/" + baseId + "/" + tableName + "/" + recordId;
            var httpWebRequest = CreateWebRequest("GET", requestUrl);
            var theResultString = ReadResponse(httpWebRequest, out hasexception);
            // Parsing is skipped on failure because the returned string is then the error message,
            // not JSON.
            return hasexception ? null : JObject.Parse(theResultString);
        }

        /// <summary>
        /// Returns the "records" array of the response, or null when the request failed.
        /// </summary>
        public static JArray GetRecords(string tableName, string[] fields)
        {
            var theResultString = ListRecords(airtableBasePermissionBuilder, tableName, fields, out bool hasexception);
            if (!hasexception)
            {
                JObject theResult = JObject.Parse(theResultString);
                return (JArray)theResult["records"];
            }
            return null;
        }

        /// <summary>
        /// Creates one default object per record, so list index i lines up with record i. The
        /// callers then fill each object's fields by index.
        /// </summary>
        public static IList<T> GetListFromRecords<T>(JArray records) where T : new()
        {
            var theObjectList = new List<T>();
            for (var i = 0; i < records.Count; i++)
            {
                theObjectList.Add(new T());
            }
            return theObjectList;
        }



        /// <summary>
        /// String fields are null when the record lacks them. maxedge must be present, because the
        /// explicit int conversion throws on a missing token.
        /// </summary>
        public static IList<osmlimit> GetList_osmlimit()
        {
            JArray records = GetRecords("osmlimit", new string[] { "name", "maxedge", "querytype" });
            if (records != null)
            {
                var theList = GetListFromRecords<osmlimit>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].name = (string)records[i]["fields"]["name"];
                    theList[i].maxedge = (int)records[i]["fields"]["maxedge"];
                    theList[i].querytype = (string)records[i]["fields"]["querytype"];
                }
                return theList;
            }
            return null;
        }

        /// <summary>
        /// Columns whose names contain a space, such as "centralmeridian static", are read by that
        /// exact key.
        /// </summary>
        public static IList<Table.projection> GetList_projection()
        {
            JArray records = GetRecords("projection", new string[] { "title", "projectionname", "thumbnail", "description", "centralmeridian", "centralmeridian static", "latitudeoforigin", "latitudeoforigin static", "standardparallel1", "standardparallel1 static" });
            if (records != null)
            {
                var theList = GetListFromRecords<Table.projection>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].title = (string)records[i]["fields"]["title"];
                    theList[i].projectionname = (string)records[i]["fields"]["projectionname"];
                    theList[i].thumbnail = (string)records[i]["fields"]["thumbnail"];
                    theList[i].description = (string)records[i]["fields"]["description"];
                    // Missing numeric fields stay null, so later code can tell "not set" apart
                    // from 0.
                    theList[i].centralmeridian = records[i]["fields"]["centralmeridian"] != null ? (double?)records[i]["fields"]["centralmeridian"] : null;
                    theList[i].latitudeoforigin = records[i]["fields"]["latitudeoforigin"] != null ? (double?)records[i]["fields"]["latitudeoforigin"] : null;
                    theList[i].standardparallel1 = records[i]["fields"]["standardparallel1"] != null ? (double?)records[i]["fields"]["standardparallel1"] : null;
                    // A missing static flag becomes false rather than null.
                    theList[i].standardparallel1Static = records[i]["fields"]["standardparallel1 static"] == null ? false :  (bool?)records[i]["fields"]["standardparallel1 static"];
                    theList[i].latitudeoforiginStatic = records[i]["fields"]["latitudeoforigin static"] == null ? false : (bool?)records[i]["fields"]["latitudeoforigin static"];
                    theList[i].centralmeridianStatic = records[i]["fields"]["centralmeridian static"] == null ? false : (bool?)records[i]["fields"]["centralmeridian static"];

                }
                return theList;
            }
            return null;
        }

        /// <summary>
        /// Keeps the order of the linked ids, drops ids with no match in ObjectList and repeats
        /// duplicated ids. A record without the field, which the service leaves out when it is empty,
        /// gives an empty list.
        /// </summary>
        public static List<T> MatchSubrecordIdsWithObjectFromlist<T>(string fieldname, JToken subrecord, IList<T> ObjectList) where T : fieldbookItem
        {
            // The linked field holds an array of record ids; the cast gives null when the field is
            // absent.
            var subrecordids = (JArray)subrecord["fields"][fieldname];
            var theList = new List<T>();
            foreach (JToken id in subrecordids ?? new JArray())
            {
                // Linear search by id string; if ObjectList holds the same id twice, the first
                // entry wins.
                var item = ObjectList.Where((i) => i.id == id.ToString()).FirstOrDefault();
                if (item != null) theList.Add(item);
            }
            return theList;
        }

        /// <summary>
        /// attributionList should come from GetList_attribution so the linked ids can resolve.
        /// zoomlow, zoomhigh and isdem must be present, or their casts throw.
        /// </summary>
        public static IList<rasterprovider> GetList_rasterprovider(IList<attribution> attributionList)
        {
            JArray records = GetRecords("rasterprovider", new string[] { "name", "zoomlow", "zoomhigh", "isdem", "attribution" });
            if (records != null)
            {
                var theList = GetListFromRecords<rasterprovider>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].name = (string)records[i]["fields"]["name"];
                    theList[i].zoomlow = (int)records[i]["fields"]["zoomlow"];
                    theList[i].zoomhigh = (int)records[i]["fields"]["zoomhigh"];
                    theList[i].isdem = (bool)records[i]["fields"]["isdem"];
                    theList[i].attribution = MatchSubrecordIdsWithObjectFromlist("attribution", records[i], attributionList);
                }
                return theList;
            }
            return null;
        }

        /// <summary>
        /// Copies id, name and tag; a missing name or tag leaves that field null.
        /// </summary>
        public static IList<preset> GetList_preset()
        {
            JArray records = GetRecords("preset", new string[] { "name", "tag" });
            if (records != null)
            {
                var theList = GetListFromRecords<preset>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].name = (string)records[i]["fields"]["name"];
                    theList[i].tag = (string)records[i]["fields"]["tag"];
                }
                return theList;
            }
            return null;
        }

        /// <summary>
        /// Copies only the record id and name.
        /// </summary>
        public static IList<newlayer> GetList_newlayer()
        {
            JArray records = GetRecords("newlayer", new string[] { "name" });
            if (records != null)
            {
                var theList = GetListFromRecords<newlayer>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].name = (string)records[i]["fields"]["name"];
                }
                return theList;
            }
            return null;
        }

        /// <summary>
        /// Attributions have no links, so this list can be built first and passed to
        /// GetList_rasterprovider.
        /// </summary>
        public static IList<attribution> GetList_attribution()
        {
            JArray records = GetRecords("attribution", new string[] { "text" });
            if (records != null)
            {
                var theList = GetListFromRecords<attribution>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].text = (string)records[i]["fields"]["text"];
                }
                return theList;
            }
            return null;
        }

        /// <summary>
        /// Reads the accounts table, whose "name" column becomes accountname. rastersize is
        /// required by its int cast. Each linked column is resolved against the matching list
        /// passed in, and ids missing from that list are dropped.
        /// </summary>
        public static IList<Permissions> GetList_permissions(IList<rasterprovider> rasterproviderList, IList<preset> presetList, IList<projection> projectionList, IList<newlayer> newlayerList, IList<osmlimit> osmlimitList)
        {
            JArray records = GetRecords("accounts", new string[] { "name", "description", "rasterprovider", "preset", "projection", "newlayer", "osmlimit", "rastersize" });
            if (records != null)
            {
                var theList = GetListFromRecords<Permissions>(records);
                for (var i = 0; i < records.Count; i++)
                {
                    theList[i].id = (string)records[i]["id"];
                    theList[i].accountname = (string)records[i]["fields"]["name"];
                    theList[i].description = (string)records[i]["fields"]["description"];
                    theList[i].rastersize = (int)records[i]["fields"]["rastersize"];
                    theList[i].rasterprovider = MatchSubrecordIdsWithObjectFromlist("rasterprovider", records[i], rasterproviderList);
                    theList[i].preset = MatchSubrecordIdsWithObjectFromlist("preset", records[i], presetList);
                    theList[i].projection = MatchSubrecordIdsWithObjectFromlist("projection", records[i], projectionList);
                    theList[i].newlayer = MatchSubrecordIdsWithObjectFromlist("newlayer", records[i], newlayerList);
                    theList[i].osmlimit = MatchSubrecordIdsWithObjectFromlist("osmlimit", records[i], osmlimitList);

                }
                return theList;
            }
            return null;
        }


        /// <summary>
        /// Sorting by release descending with maxRecords=1 makes records[0] the newest package.
        /// Only WebException is caught: an empty records array or a missing release throws from the
        /// returned task. On a web failure an AppPackage with default fields is returned, so
        /// callers see empty values rather than an exception.
        /// </summary>
        public static async Task<AppPackage> GetLatestPackage()
        {
            var requestUrl = airtableHost + "/" + airtableBase + "/Packages";
            requestUrl += "?sort[0][field]=release&sort[0][direction]=desc&maxRecords=1";
            var httpWebRequest = CreateWebRequest("GET", requestUrl);
            try
            {
                // ConfigureAwait(false) lets the continuation run off the calling thread, so the
                // code after it must not touch UI controls.
                using (var httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync().ConfigureAwait(false))
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        string responseString = await streamReader.ReadToEndAsync().ConfigureAwait(false);
                        JObject theResult = JObject.Parse(responseString);
                        return new AppPackage
                        {
                            package_id = (string)theResult["records"][0]["fields"]["package_id"],
                            release = (int)theResult["records"][0]["fields"]["release"],
                            url = (string)theResult["records"][0]["fields"]["url"],
                            notes = (string)theResult["records"][0]["fields"]["notes"],
                        };

                    }
                }

            }
            catch (WebException e)
            {
                Console.WriteLine(e);
                e.Response?.Close();
                return new AppPackage {};
            }
        }


        /// <summary>
        /// Same newest-release lookup as GetLatestPackage, run against the Permissionsets_64 table.
        /// On a WebException it returns a PermissionPackage with default fields, without writing
        /// anything to the console.
        /// </summary>
        public static async Task<PermissionPackage> GetLatestPermissionSet()
        {
            var requestUrl = airtableHost + "/" + airtableBase + "/Permissionsets_64";
            requestUrl += "?sort[0][field]=release&sort[0][direction]=desc&maxRecords=1";
            var httpWebRequest = CreateWebRequest("GET", requestUrl);
            try
            {
                using (var httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync().ConfigureAwait(false))
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        string responseString = await streamReader.ReadToEndAsync().ConfigureAwait(false);
                        JObject theResult = JObject.Parse(responseString);
                        return new PermissionPackage()
                        {
                            permissionset_id = (string)theResult["records"][0]["fields"]["permissionset_id"],
                            release = (int)theResult["records"][0]["fields"]["release"],
                            url = (string)theResult["records"][0]["fields"]["url"],
                            notes = (string)theResult["records"][0]["fields"]["notes"],
                        };

                    }
                }

            }
            catch (WebException e)
            {
                e.Response?.Close();
                return new PermissionPackage { };
            }
        }

    }
}
