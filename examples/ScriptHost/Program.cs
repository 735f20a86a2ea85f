/*
 * A command-line host that drives the mapping library directly. Main runs the library's startup
 * hooks and logging setup once, then Run picks a handler by the first word and hands it the
 * remaining words as positional inputs. Each handler builds the library's objects or argument
 * records from those words, parsing numbers through D. It then calls the library in the same order
 * the host's scripts would and prints what comes back. The exit code is 0 when the handler
 * returned, 1 when no command was given, and 2 when any exception escaped, with only its innermost
 * message printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Analytics;
using SyviMex.Json;
using SyviMex.Maproom;
using SyviMex.Maproom.Analytics;
using SyviMex.Maproom.DEM;
using SyviMex.Maproom.License;
using SyviMex.Maproom.Table;
using SyviMex.Maproom.Web;
using SyviMex.Maproom.WebOps;

namespace ScriptHost
{
    /// <summary>
    /// Does the host's part: one command a job, whose words are the job's inputs. It creates the
    /// library's classes, calls them as the host's scripts do, and prints what they return.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Source projection for the map and dem commands: their inputs are longitude/latitude
        /// degrees on WGS84, given in proj4 syntax.
        /// </summary>
        private const string LonLat = "+proj=longlat +datum=WGS84 +no_defs";

        public static int Main(string[] args)
        {
            // As the host does before its first call: hook the loaders of the embedded libraries, set up logging.
            new Startup();
            new ProjectionStartup();
            new Log().Setup();
            if (args.Length == 0)
            {
                Console.WriteLine("commands: map templates dem osm-download osm-parse shapefile collada licence licence-file mail keys releases permissions permission-set analytics buildings (see README)");
                return 1;
            }
            try
            {
                // The command word is stripped, so each handler counts its own inputs from 0. A
                // missing input surfaces as IndexOutOfRangeException and exits with 2.
                Run(args[0], args.Skip(1).ToArray());
                return 0;
            }
            catch (Exception e)
            {
                // GetBaseException unwraps wrapped exceptions, such as the AggregateException that
                // a faulted .Result or Wait throws in the web commands, so the printed text is the
                // innermost cause.
                Console.WriteLine("Error: " + e.GetBaseException().Message);
                return 2;
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "12.5" reads as 12.5 even where the machine's
        /// locale uses a comma as its decimal separator.
        /// </summary>
        private static double D(string word)
        {
            return double.Parse(word, CultureInfo.InvariantCulture);
        }

        private static void Run(string command, string[] a)
        {
            // Matches the exact, case-sensitive command word.
            switch (command)
            {
                case "map": Map(a); break;
                case "templates": Templates(a); break;
                case "dem": Elevation(a); break;
                case "osm-download": OsmDownload(a); break;
                case "osm-parse": OsmParse(a); break;
                case "shapefile": Shapefile(a); break;
                case "collada": Collada(a); break;
                case "licence": Licence(a); break;
                // The licence is stamped with the local current time, which goes between inputs 3
                // and 4 in BuildLicense's argument order.
                case "licence-file": Console.WriteLine(new LicenseMethods { rootfolder = a[0] }.BuildLicense(a[1], a[2], a[3], DateTime.Now, a[4], a[5], a[6])); break;
                case "mail": new LicenseMethods().SendLicenseByEmail(a[0]); break;
                case "keys": Keys(a); break;
                case "releases": Releases(a); break;
                case "permissions": Permissions(); break;
                case "permission-set": PermissionSet(a); break;
                case "analytics": Analytics(a); break;
                case "buildings": Buildings(a); break;
                // Any other word lands here and, through Main's catch, exits with 2.
                default: throw new ArgumentException("unknown command " + command);
            }
        }

        // map <root> <session> <cache> <tileServer> <lon> <lat> <halfWidth> <halfHeight> <zoom> <tileLimit> <targetProj4> [apikey]
        private static void Map(string[] a)
        {
            // swneDistance is built in SwneD's s, w, n, e order from halfHeight (input 7) and
            // halfWidth (input 6). For example, halfWidth 2 and halfHeight 1 give SwneD(1, 2, 1,
            // 2). The usage's tileLimit (input 9) feeds rastersize, and apikey is empty when not
            // given.
            var arguments = new ReprojectArguments
            {
                theRootFolder = a[0],
                sessionFolder = a[1],
                cacheFolder = a[2],
                tileServer = a[3],
                geoPoint = new GeoPoint(D(a[4]), D(a[5])),
                swneDistance = new SwneD(D(a[7]), D(a[6]), D(a[7]), D(a[6])),
                zoomlevel = int.Parse(a[8]),
                rastersize = int.Parse(a[9]),
                sourceProjection = LonLat,
                targetProjection = a[10],
                apikey = a.Length > 11 ? a[11] : ""
            };
            // ReprojectRaster_event fills path, message and count through ref. They start as null,
            // empty and 0, so the print shows those values for any that the call leaves untouched.
            string path = null, message = "";
            int count = 0;
            bool status = new Raster().ReprojectRaster_event(arguments, ref path, ref message, ref count);
            Console.WriteLine("status: {0}\ntiles: {1}\n{2}reprojected: {3}", status, count, message, path);
        }

        // templates list|add|remove|test <cache> [name] [urltemplate|token]; templates bing <metadataUrl>
        private static void Templates(string[] a)
        {
            // bing takes the metadata URL as input 1 and no cache folder. Its ImageSource is
            // pointed at the system temp folder instead.
            if (a[0] == "bing")
            {
                var bing = new ImageSourceTemplate("Bing") { requesturl = a[1] };
                // C# evaluates arguments left to right, so getBingUrlTemplate runs before
                // urltemplate and message are read back from the same template object it fills.
                Console.WriteLine("{0}: {1}{2}", new ImageSource(Path.GetTempPath()).getBingUrlTemplate(bing), bing.urltemplate, bing.message);
                return;
            }
            // Every other subcommand takes the cache folder as input 1 and any template name as
            // input 2.
            var source = new ImageSource(a[1]);
            // An unknown subcommand matches no case and prints nothing, yet still exits with 0.
            switch (a[0])
            {
                case "list":
                    // A system template may carry only a request URL, so that URL is shown when
                    // urltemplate is null.
                    foreach (ImageSourceTemplate t in source.GetSystemTemplates()) Console.WriteLine("system: {0} {1}", t.name, t.urltemplate ?? t.requesturl);
                    foreach (ImageSourceTemplate t in source.GetUserTemplates()) Console.WriteLine("user: {0} {1}", t.name, t.urltemplate);
                    break;
                case "add":
                    source.AddUserTemplate(new ImageSourceTemplate(a[2], a[3]));
                    Console.WriteLine("user templates: {0}", source.GetUserTemplates().Length);
                    break;
                case "remove":
                    // The template to remove is built from its name alone.
                    Console.WriteLine("removed: {0}", source.RemoveUserTemplate(new ImageSourceTemplate(a[2])));
                    break;
                case "test":
                    ImageSourceTemplate template;
                    // The token is input 3 and is empty when not given. The template is read
                    // through ?., so a null template prints blank lines instead of throwing.
                    bool available = source.GetUrlTemplate(a[2], a.Length > 3 ? a[3] : "", out template);
                    Console.WriteLine("available: {0}\n{1}\n{2}", available, template?.PopulateUrlTemplate(), template?.message);
                    break;
            }
        }

        // dem <SRTM1|SRTM3|ETOPO1|ETOPO2> <cache> <session> <s> <w> <n> <e> [zipUrl|-] [<targetProj4> <s> <w> <n> <e> <pixelsPerUnit>]
        private static void Elevation(string[] a)
        {
            // Any word other than SRTM1, SRTM3 and ETOPO1 selects ETOPO2. The cast on ETOPO1 gives
            // the nested conditionals their common Dem type.
            Dem dem = a[0] == "SRTM1" ? new SRTM1() : a[0] == "SRTM3" ? new SRTM3() : a[0] == "ETOPO1" ? (Dem)new ETOPO1() : new ETOPO2();
            string cache = a[1], session = a[2];
            var box = new SwneD(D(a[3]), D(a[4]), D(a[5]), D(a[6]));
            if (a.Length > 7 && a[7] != "-")
            {
                // The zip is saved in the session folder under the URL's last path segment, so
                // .../tile.zip becomes <session>/tile.zip. It is then unpacked into a cache
                // subfolder named after the source word.
                string zip = Path.Combine(session, Path.GetFileName(new Uri(a[7]).LocalPath));
                Directory.CreateDirectory(session);
                bool downloaded = dem.DownloadDemFile(a[7], zip, "");
                // && short-circuits, so Unzip runs only after a successful download; otherwise
                // unzipped prints False.
                Console.WriteLine("downloaded: {0}, unzipped: {1}", downloaded, downloaded && dem.Unzip(zip, Path.Combine(cache, a[0])));
            }
            // GetDemFileNames fills pixelBottomLeft through ref. The same pixel is handed to
            // ReprojectDem later, so it must come from this call.
            var pixelBottomLeft = new Pixel();
            Mosaic<string> names = dem.GetDemFileNames(box, ref pixelBottomLeft);
            Console.WriteLine("tiles: {0}", string.Join(" ", names.ToFlatList()));
            Mosaic<string> images = dem.GetDemImageFiles(a[0], session, cache, names, "");
            // An empty path marks a tile that has no image; it is printed as (missing).
            Console.WriteLine("tile images: {0}", string.Join(" ", images.ToFlatList().Select(p => p == "" ? "(missing)" : p)));
            string mosaic = dem.BuildDemImageMosaic(images, dem.GetDemData(), session);
            Console.WriteLine("mosaic: {0}", mosaic);
            // Reprojection needs all of inputs 8–13, so it runs only when input 13 exists. Input 7
            // must then be present as well, as '-' to skip the download.
            if (a.Length > 13)
            {
                // The location is the box centre, given as longitude then latitude. For example, s
                // 45, w 6, n 46 and e 7 give (6.5, 45.5).
                var location = new GeoPoint((box.w + box.e) / 2, (box.s + box.n) / 2);
                var target = new SwneD(D(a[9]), D(a[10]), D(a[11]), D(a[12]));
                // Inputs 9–12 are the target box in s, w, n, e order, input 8 is the target proj4
                // and input 13 is the pixels per unit.
                Console.WriteLine("height map: {0}", dem.ReprojectDem(location, target, a[8], LonLat, mosaic, pixelBottomLeft, session, cache, D(a[13])));
            }
        }

        // osm-download <session> <s> <w> <n> <e> [datatype]
        private static void OsmDownload(string[] a)
        {
            string output;
            // The data type defaults to an empty string. Success comes back as the bool and the
            // result text through out.
            bool ok = new OsmParser().GetOsmBox(a[0], new SwneD(D(a[1]), D(a[2]), D(a[3]), D(a[4])), a.Length > 5 ? a[5] : "", out output);
            Console.WriteLine("{0}: {1}", ok, output);
        }

        // osm-parse <xml> <proj4> <shiftLon> <shiftLat>
        private static void OsmParse(string[] a)
        {
            var parser = new OsmParser();
            parser.ParseOsm(a[0], a[1], D(a[2]), D(a[3]));
            // ShiftNodes runs after ParseOsm so that parsed nodes exist to shift. It receives the
            // same shift pair twice, once on each side of the proj4 text.
            parser.ShiftNodes(D(a[2]), D(a[3]), a[1], D(a[2]), D(a[3]));
            bool found;
            foreach (string id in parser.getArrSolitaireNodeId())
            {
                osmnode node = parser.getNode(id, out found);
                Console.WriteLine("node {0}: {1} tags {2}", id, node.geopoint, string.Join(",", node.GetTagKeys()));
            }
            foreach (string id in parser.getArrWayId())
            {
                osmway way = parser.getWay(id, out found);
                // FirstOrDefault with ?. prints a blank position for a way that holds no nodes.
                Console.WriteLine("way {0}: {1} nodes, first {2}", id, way.arrOsmNode.Count, way.arrOsmNode.FirstOrDefault()?.geopoint);
            }
            foreach (string id in parser.getArrRelationId())
            {
                osmrelation relation = parser.getRelation(id, out found);
                Console.WriteLine("relation {0}: outer {1} inner {2}", id, string.Join(",", relation.outer), string.Join(",", relation.inner));
            }
        }

        // shapefile <shp> <projectionName> <anchorLon> <anchorLat> [caption]
        private static void Shapefile(string[] a)
        {
            var projection = new ProjectionObject(a[1]) { anchorLon = D(a[2]), anchorLat = D(a[3]) };
            // BuildProjectionInfo must run before theInfo is read below. The anchor longitude and
            // latitude set here are also passed to the loaders directly.
            projection.BuildProjectionInfo();
            Console.WriteLine("captions: {0}", string.Join(", ", ShapefileParser.GetCaptions(a[0])));
            // A fifth input selects LoadShapefile2, which also takes the caption.
            List<MaxShape> shapes = a.Length > 4
                ? ShapefileParser.LoadShapefile2(a[0], projection.theInfo, D(a[2]), D(a[3]), a[4])
                : ShapefileParser.LoadShapefile(a[0], projection.theInfo, D(a[2]), D(a[3]));
            foreach (MaxShape shape in shapes)
                Console.WriteLine("{0} {1}: {2}", shape.type, shape.name, string.Join(" ", shape.knots.Select(k => string.Format(CultureInfo.InvariantCulture, "({0:F1},{1:F1})", k.X, k.Y))));
        }

        // collada <dae> [<utmProj4> <targetProj4>]
        private static void Collada(string[] a)
        {
            var city = new CyberCity3D();
            // The namespace manager read from the file is needed by every geometry query that
            // follows.
            XmlNamespaceManager manager = city.GetNamespaceManager(a[0]);
            foreach (XmlNode geometry in city.GetDaeGeometryNodes(a[0], manager))
            {
                int[] materials;
                int[][] triangles = city.GetTriFromGeometry(geometry, manager, out materials);
                // Reprojection is switched on only when input 2 exists; otherwise empty projection
                // strings are passed. The other arguments are a default GeoPoint, four zeros and a
                // final 1.
                double[][] vertices = city.GetVertsFromGeometry(geometry, manager, a.Length > 2, new GeoPoint(), 0, 0, 0, 0, 1, a.Length > 2 ? a[1] : "", a.Length > 2 ? a[2] : "");
                // vertices[0] is read without a check, so a geometry with no vertices throws and
                // the run exits with 2.
                Console.WriteLine("{0}: {1} triangles, materials {2}, {3} vertices, first ({4})", geometry.Attributes["id"].Value, triangles.Length,
                    string.Join(",", materials), vertices.Length, string.Join(", ", vertices[0].Select(v => v.ToString("F3", CultureInfo.InvariantCulture))));
            }
        }

        // licence <dllDir> <cache> [productKey]
        private static void Licence(string[] a)
        {
            var manager = new LicenseManager(a[0]);
            // With a product key the licence is activated, with the second argument fixed at "1";
            // without one the existing licence is only verified.
            if (a.Length > 2) manager.ActivateLicense(a[2], "1");
            else manager.VerifyLicense();
            Console.WriteLine("licence: {0} {1}", manager.Status(), manager.StatusLabel);
            // A trial is activated on every run after the licence check, and the status is printed
            // again so that both states show.
            manager.ActivateTrial();
            Console.WriteLine("trial: {0} {1}", manager.Status(), manager.StatusLabel);
            // Status 0 counts as verified. The status read here is the one left after the trial
            // activation.
            bool verified = manager.Status() == 0;
            var user = new User();
            string message = "";
            // BuildUser fills user in place and writes its report into message through ref.
            manager.BuildUser(user, a[1], verified, ref message);
            Console.WriteLine(message);
            // permissions?. prints a blank raster size when BuildUser left no permissions.
            Console.WriteLine("account: {0}, raster size {1}", user.license.accounttype, user.permissions?.rastersize);
        }

        // keys <apiKey> <versionId> <email> [productKey newDate]
        private static void Keys(string[] a)
        {
            // ApiKey and VersionId are static state on CryplexApiExtensions and must be set before
            // any of the calls below.
            CryplexApiExtensions.ApiKey = a[0];
            CryplexApiExtensions.VersionId = a[1];
            // The new key's date is one year from today, formatted as yyyy-MM-dd.
            Console.WriteLine(CryplexApiExtensions.GenerateSingleKey(DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"), a[2]));
            Console.WriteLine(CryplexApiExtensions.FindKeyByEmail(a[2]));
            Console.WriteLine(CryplexApiExtensions.RevokeKeyByEmail(a[2]));
            Console.WriteLine(CryplexApiExtensions.DeleteKeyByEmail(a[2]));
            // A date update needs both a product key and the new date. The server's response text
            // comes back through out.
            if (a.Length > 4)
            {
                string response;
                Console.WriteLine("{0}: {1}", CryplexApiExtensions.UpdateDateOnKey(a[3], a[4], out response), response);
            }
        }

        // releases <licenseKey>
        private static void Releases(string[] a)
        {
            // ?. prints an empty version when GetLatestRelease returns null.
            Console.WriteLine("latest release: {0}", new WebApi().GetLatestRelease(a[0])?.version);
        }

        // permissions
        private static void Permissions()
        {
            IList<Permissions> permissions = new PermissionsBuilder().BuildPermissionsList();
            // A null list is reported as the table service not answering instead of being thrown.
            Console.WriteLine("permission sets: {0}", permissions == null ? "none (the table service did not answer)" : permissions.Count.ToString());
            // .Result blocks on each asynchronous lookup. A failure arrives wrapped in
            // AggregateException, which Main unwraps.
            AppPackage app = Airtable.GetLatestPackage().Result;
            PermissionPackage set = Airtable.GetLatestPermissionSet().Result;
            Console.WriteLine("latest package: {0} release {1}\nlatest permission set: {2} release {3}", app.package_id, app.release, set.permissionset_id, set.release);
        }

        // permission-set <cache> <account> <release> <url>
        private static void PermissionSet(string[] a)
        {
            // Only release and url of the package come from the inputs. The encrypted set file and
            // dirty.json are both taken from the cache folder.
            var package = new PermissionPackage { release = int.Parse(a[2]), url = a[3] };
            // The dirty record reads dirty.json when the file exists; otherwise it starts at
            // release 0.
            Permissions permissions = new PermissionsBuilder().GetPermissionSet(Path.Combine(a[0], "AllEncryptedPermissionSet.pms"), a[1], new dirty(Path.Combine(a[0], "dirty.json")), package);
            // Every access is null-guarded, so a null result prints blanks and an empty provider
            // list.
            Console.WriteLine("{0}: raster size {1}, providers {2}", permissions?.accountname, permissions?.rastersize, string.Join(", ", permissions?.rasterprovider?.Select(r => r.name) ?? new string[0]));
        }

        // analytics <userkey> <email> <nodelock> <name> <version> <hwid>
        private static void Analytics(string[] a)
        {
            var mixPanel = new MixPanel();
            // Input 4 must parse as an integer, since each tracking call takes the version as an
            // int.
            int version = int.Parse(a[4]);
            // Each call is waited on through .Result before the next starts, so the tracking calls
            // run one after another.
            Console.WriteLine("start app: {0}", mixPanel.TrackEventStartApp(a[0], a[3], version, a[5]).Result);
            Console.WriteLine("preset: {0}", mixPanel.TrackEventPreset("preset", a[0], a[3], version, a[5]).Result);
            Console.WriteLine("generic: {0}", mixPanel.TrackEventGeneric("event", a[0], a[3], version, a[5]).Result);
            Console.WriteLine("new user: {0}", mixPanel.AddNewUser(a[0], a[1], a[2], a[3], version).Result);
            Console.WriteLine("bulk: {0}", mixPanel.AddNewUserBulk().Success);
            Console.WriteLine("trigger event: {0}", Events.TriggerEvent(a[0], a[1], a[2], "start_app_user"));
            string message;
            // The message filled through out is printed after the connection result.
            Console.WriteLine("connection: {0} {1}", WebTools.CheckWebConnection(out message), message);
        }

        // buildings <emailTo> <emailFrom> <kmlPath>
        private static void Buildings(string[] a)
        {
            // Both sends are kept as delegates so each one runs and fails on its own. If the
            // sample-data send fails, the order send is still tried.
            foreach (Func<System.Threading.Tasks.Task> send in new Func<System.Threading.Tasks.Task>[] { () => NodeApi.SendCybercitySampleData(a[0]), () => NodeApi.SendCybercity3DOrder(a[1], a[0], a[2]) })
            {
                try
                {
                    // Wait rethrows a faulted task as AggregateException, which is the type the
                    // catch below expects.
                    send().Wait();
                    Console.WriteLine("sent");
                }
                catch (AggregateException e)
                {
                    // Only the innermost message is shown, and the loop goes on to the next send.
                    Console.WriteLine("not sent: {0}", e.GetBaseException().Message);
                }
            }
        }
    }
}
