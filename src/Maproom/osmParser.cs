/*
 * Fetches OpenStreetMap data for a lon/lat box from the Overpass API and turns the saved XML into
 * projected nodes, ways and relations held by id. GetOsmBox builds the query with
 * BuildOverpassQuery, streams the reply to a file and reports progress through
 * backgroundWorkerOsm. ParseOsm then loads that file, reprojects all nodes from WGS84 in one
 * batch, links ways to node objects and records relation members by way id. Afterwards ShiftNodes
 * can move nodes and the get methods read results; each ParseOsm call starts from empty
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DotSpatial.Projections;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using System.ComponentModel;

namespace SyviMex.Maproom
{
    public class OsmParser
    {
        private Dictionary<string, osmnode> nodeDict; //to store the node coordinates by reference, used by the way building
        private Dictionary<string, osmnode> solitaireNodeDict; //for storing solitaire osm nodes. Some of those will be the result of way cropping.
        private Dictionary<string, osmway> wayDict; //used by relation building
        /// <summary>
        /// Relations by id, including tagless ones whose id is absent from arrRelationId.
        /// </summary>
        private Dictionary<string, osmrelation> relationDict;
        /// <summary>
        /// The id lists give callers an order to enumerate in and are filled as ParseOsm and
        /// ParseOsmRelation run.
        /// </summary>
        private List<string> arrSolitaireNodeId;
        private List<string> arrWayId;
        private List<string> arrRelationId;

        /// <summary>
        /// Every progress call passes the same report object, so listeners see one instance that is
        /// updated between calls.
        /// </summary>
        public BackgroundWorker backgroundWorkerOsm = new BackgroundWorker();
        public ReprojectionReport report = new ReprojectionReport();


        public OsmParser()
        {
            this.nodeDict = new Dictionary<string, osmnode>();
            this.solitaireNodeDict = new Dictionary<string, osmnode>();
            this.wayDict = new Dictionary<string, osmway>();
            this.relationDict = new Dictionary<string, osmrelation>();
            this.arrSolitaireNodeId = new List<string>();
            this.arrWayId = new List<string>();
            this.arrRelationId = new List<string>();
            // ReportProgress throws InvalidOperationException unless this is true, and GetOsmBox
            // calls it before doing anything else.
            this.backgroundWorkerOsm.WorkerReportsProgress = true;
        }

        /// <summary>
        /// On a miss the returned value is the dictionary's default, null, not an empty relation.
        /// </summary>
        public osmrelation getRelation(string id, out bool success)//If the relation is not found success is false;
        {
            osmrelation outrelation;
            if (this.relationDict.TryGetValue(id, out outrelation)) success = true;
            else success = false;

            return outrelation;
        }

        /// <summary>
        /// Lookups read the latest ParseOsm results, and a miss returns the type's default with
        /// success false.
        /// </summary>
        public osmway getWay(string id, out bool success)//if the way is not found success is false;
        {
            osmway outway;
            if (this.wayDict.TryGetValue(id, out outway)) success = true;
            else success = false;

            return outway;
        }
        public osmnode getNode(string id, out bool success)//if the node is not found success is false;
        {
            osmnode outosmnode;
            if (this.nodeDict.TryGetValue(id, out outosmnode)) success = true;
            else success = false;

            return outosmnode;
        }

        /// <summary>
        /// Solitaire nodes are those no parsed way references, and the same objects also sit in the
        /// full node dictionary.
        /// </summary>
        public osmnode getSolitaireNode(string id, out bool success)//if the solitaire node is not found success is false;
        {
            osmnode outosmnode;
            if (this.solitaireNodeDict.TryGetValue(id, out outosmnode)) success = true;
            else success = false;

            return outosmnode;
        }

        /// <summary>
        /// ToArray hands out a copy, so callers cannot change the stored list.
        /// </summary>
        public string[] getArrSolitaireNodeId()
        {
            return this.arrSolitaireNodeId.ToArray();
        }
        public string[] getArrWayId()
        {
            return this.arrWayId.ToArray();
        }

        public string[] getArrRelationId()
        {
            return this.arrRelationId.ToArray();
        }

        /// <summary>
        /// Builds a GET URL that carries the Overpass QL script in the data parameter. The bbox is
        /// written south, west, north, east in the invariant culture, so s=52, w=4, n=52.1 and
        /// e=4.1 become (52,4,52.1,4.1) with dots in any locale.
        /// </summary>
        public string BuildOverpassQuery(SwneD swneLonLat, string datatype)
        {
            StringBuilder QueryString = new StringBuilder();
            string overpassurl = "http://overpass-api.de/api/interpreter";
            string bbox = String.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3})", swneLonLat.s, swneLonLat.w, swneLonLat.n, swneLonLat.e);

            if (datatype == "")
            {
                // With no datatype, the query asks for the nodes and ways in the box together with
                // their related nodes and relations.
                QueryString.AppendFormat("{0}?data=(", overpassurl);
                QueryString.AppendFormat("node{0};rel(bn)->.x;", bbox);
                QueryString.AppendFormat("way{0};node(w)->.x;rel(bw);", bbox);
                QueryString.AppendFormat(");out qt;");
            }
            else
            { 
                // A datatype holding "=" is treated as one key=value filter; key and value are
                // quoted apart in the tag selector.
                if (datatype.IndexOf("=") > -1)
            {
                // Turns building=yes into building"="yes, which gives selectors such as
                // node["building"="yes"] followed by the box.
                datatype = datatype.Replace("=", "\"=\"");
                QueryString.AppendFormat("{0}?data=",overpassurl);
                // boxCollection holds every way and node in the box plus what they recurse down
                // to.
                QueryString.AppendFormat("(way{0};>;)->.wBox;", bbox);
                QueryString.AppendFormat("(node{0};>;)->.nBox;", bbox);
                QueryString.AppendFormat("(.wBox;.nBox;)->.boxCollection;");
                QueryString.AppendFormat("(node[\"{0}\"]{1};)->.Ncollection;", datatype, bbox);
                // The > recursion pulls in member nodes and ways that may lie outside the box.
                QueryString.AppendFormat("(way[\"{0}\"]{1};>;)->.Wcollection;", datatype, bbox);
                QueryString.AppendFormat("(relation[\"{0}\"]{1};>;)->.Rcollection;", datatype, bbox);
                QueryString.AppendFormat("(.Ncollection;.Wcollection;.Rcollection;)->.collection;");
                // Subtracting the box set leaves the out-of-box extras as hole, and subtracting
                // hole keeps the in-box part of the matches, which is output with the relations of
                // its ways.
                QueryString.AppendFormat("(.collection; - .boxCollection;)->.hole;");
                QueryString.AppendFormat("(.collection; - .hole;)->.cropped;");
                QueryString.AppendFormat("(.cropped; rel(bw););out qt;");
            }
            else
            {
                // Otherwise datatype is read as a list of bare keys split on spaces and commas,
                // and each key gets the same crop steps under its own set names.
                List<string> setPrefixes = new List<string>();
                char[] delim = { ' ', ',' };
                string[] strArr = datatype.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                QueryString.AppendFormat("{0}?data=", overpassurl);
                QueryString.AppendFormat("(way{0};>;)->.wBox;", bbox);
                QueryString.AppendFormat("(node{0};>;)->.nBox;", bbox);
                QueryString.AppendFormat("(.wBox;.nBox;)->.boxCollection;");

                foreach (string tag in strArr)
                {
                    // Colons are replaced only in set names, so addr:street still selects on
                    // addr:street while its sets are named from addr_street.
                    string setPrefix = tag.Replace(":", "_");
                    setPrefixes.Add(setPrefix);
                    QueryString.AppendFormat("(node[\"{0}\"]{1};)->.{2}Ncollection;",tag,bbox,setPrefix);
                    QueryString.AppendFormat("(way[\"{0}\"]{1};>;)->.{2}Wcollection;", tag, bbox, setPrefix);
                    QueryString.AppendFormat("(relation[\"{0}\"]{1};>;)->.{2}Rcollection;", tag, bbox, setPrefix);
                    QueryString.AppendFormat("(.{0}Ncollection;.{0}Wcollection;.{0}Rcollection;)->.{0}collection;",setPrefix);
                    // Each key reuses hole and reads it at once, so overwriting it does not mix
                    // keys.
                    QueryString.AppendFormat("(.{0}collection; - .boxCollection;)->.hole;", setPrefix);
                    QueryString.AppendFormat("(.{0}collection; - .hole;)->.{0}cropped;", setPrefix);
                }
                QueryString.AppendFormat("(");
                // Each cropped set is followed by rel(bw), which adds the relations of that set's
                // ways to the union before it is output.
                foreach (string setPrefix in setPrefixes)
                {
                    QueryString.AppendFormat(".{0}cropped;",setPrefix);
                    QueryString.AppendFormat(" rel(bw);");
                }
                QueryString.AppendFormat(");out qt;");
            
            }
            }

            return QueryString.ToString();
        }

        /// <summary>
        /// Downloads the Overpass reply into a fixed file name inside sessionFolder. On success it
        /// returns true and output holds that file path; on failure it returns false and output
        /// holds the error text followed by the query URL.
        /// </summary>
        public bool GetOsmBox(string sessionFolder, SwneD swneLonLat, string datatype, out string output)
        {
            report.processed = 0;
            report.message = "Downloading openstreetmap data ";

            this.backgroundWorkerOsm.ReportProgress(0, report);
            // The literal "undefined" stops the method before any request, after one progress
            // report has already been sent.
            if (datatype == "undefined")
            {
                output = "No osm query specified";
                return false;
            }

            string QueryString = this.BuildOverpassQuery(swneLonLat, datatype);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(QueryString);
            // Timeout is in milliseconds, so 200000 allows 200 seconds for the response.
            request.Timeout = 200000;
            request.Method = "GET";

            try
            {
                report.message = "Requesting openstreetmap data";
                this.backgroundWorkerOsm.ReportProgress(100, report);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    output = Path.Combine(sessionFolder, "3dsMaxOSM.xml");
                    // Creates the session folder if needed, so File.Create does not fail on a
                    // missing directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(output));
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (FileStream outputStream = File.Create(output))
                        {
                            // Uses a 65,536-byte buffer, and each chunk written updates the byte
                            // count and reports progress, so 150,000 bytes show as 146 kb by
                            // integer division.
                            byte[] inbuf = new byte[(int)Math.Pow(2, 16)];
                            int n;
                            while ((n = stream.Read(inbuf, 0, inbuf.Length)) > 0)
                            {
                                outputStream.Write(inbuf, 0, n);
                                report.processed = (int)outputStream.Length;
                                report.message = string.Format("Downloading openstreetmap data {0} kb", report.processed / 1024);
                                this.backgroundWorkerOsm.ReportProgress(100, report);
                            }
                        }
                    }
                }
                return true;
            }
            catch (WebException ex)
            {
                output = string.Format("{0}\r\n{1}\r\n{2}", ex.Message, ex.StackTrace, ex.Status);
                output += QueryString;
                // An HTTP error status can still carry a response, and it is closed here.
                ex.Response?.Close();
                return false;
            }

            catch (Exception ex)
            {
                // Any other failure, such as a file system error, reports the failing method in
                // place of the web status.
                output = string.Format("{0}\r\n{1}\r\n{2}", ex.Message, ex.StackTrace, ex.TargetSite);
                output += QueryString;
                return false;
            }
        }

        /// <summary>
        /// Loads an OSM XML file and fills the dictionaries and id lists, handling nodes first so
        /// that ways can link to them, then ways, then relations.
        /// </summary>
        public void ParseOsm(string xmlpath, string projectionString, double lonOrigin, double latOrigin)
        {
            // Fresh collections on each call stop results from an earlier file from mixing in.
            this.nodeDict = new Dictionary<string, osmnode>();
            this.solitaireNodeDict = new Dictionary<string, osmnode>();
            this.wayDict = new Dictionary<string, osmway>();
            this.relationDict = new Dictionary<string, osmrelation>();
            this.arrWayId = new List<string>();
            this.arrSolitaireNodeId = new List<string>();
            this.arrRelationId = new List<string>();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);//access the xml document to use for the analyses

            XmlNode root = doc.DocumentElement; //treat the whole xml doc as one 'NODE'
            // Only direct children of the root element are selected.
            XmlNodeList RelationNodeList = root.SelectNodes("relation");
            XmlNodeList WayNodeList = root.SelectNodes("way");
            XmlNodeList OsmNodeNodeList = root.SelectNodes("node");
            stopWatch.Stop();
            Console.WriteLine("Loaded xml and found {0} ways, {2} nodes and {3} relations. It took {1} ms", WayNodeList.Count, stopWatch.ElapsedMilliseconds,OsmNodeNodeList.Count,RelationNodeList.Count);
            double[] lonlatOrigin = { lonOrigin, latOrigin };
            //First reproject all nodes
            double[] projectedNodes = new double[OsmNodeNodeList.Count * 2];
            double[] zArr = new double[OsmNodeNodeList.Count];
            Array.Clear(zArr, 0, OsmNodeNodeList.Count);
            GeoPoint[] Gpts = new GeoPoint[OsmNodeNodeList.Count];
            // Coordinates go into one interleaved lon,lat array so that all nodes are reprojected
            // in a single call, with node i at indices 2i and 2i+1.
            int j = 0;
            for (int i = 0; i < OsmNodeNodeList.Count; i++, j += 2)
            {
                double ilon = Double.Parse(OsmNodeNodeList[i].Attributes["lon"].Value, CultureInfo.InvariantCulture);
                double ilat = Double.Parse(OsmNodeNodeList[i].Attributes["lat"].Value, CultureInfo.InvariantCulture);
                projectedNodes[j] = ilon;
                projectedNodes[j + 1] = ilat;
                Gpts[i] = new GeoPoint(lonlatOrigin);
                Gpts[i].lon = ilon;
                Gpts[i].lat = ilat;
            }
            // OSM coordinates are WGS84 lon/lat, and ReprojectPoints overwrites projectedNodes in
            // place with coordinates in projectionString.
            ProjectionInfo pi_4326 = ProjectionInfo.FromProj4String("+proj=longlat +datum=WGS84 +no_defs");
            ProjectionInfo pi_Dest = ProjectionInfo.FromProj4String(projectionString);
            Reproject.ReprojectPoints(projectedNodes, zArr, pi_4326, pi_Dest, 0, OsmNodeNodeList.Count);

            stopWatch.Restart();
            j = 0;
            for (int i = 0; i < OsmNodeNodeList.Count; i++, j += 2)
            {
                // Each GeoPoint keeps the original lon/lat and gains the projected x,y.
                Gpts[i].x = projectedNodes[j];
                Gpts[i].y = projectedNodes[j + 1];
                osmnode osmnode = new osmnode { id = OsmNodeNodeList[i].Attributes["id"].Value, geopoint = Gpts[i] };
                XmlNodeList tagNodeList = OsmNodeNodeList[i].SelectNodes("tag");
                foreach (XmlNode tag in tagNodeList)
                {
                    osmnode.tag.Add(tag.Attributes["k"].Value, tag.Attributes["v"].Value);
                }

                // Every node starts in both dictionaries as the same object, and ways later remove
                // the ones they use from the solitaire set. A repeated node id throws
                // ArgumentException from Dictionary.Add.
                this.nodeDict.Add(osmnode.id, osmnode);
                this.solitaireNodeDict.Add(osmnode.id, osmnode);

            }
            stopWatch.Stop();
            Console.WriteLine("Storing all nodes in a dictionary. It took {0} ms", stopWatch.ElapsedMilliseconds);

            stopWatch.Restart();
            foreach (XmlNode way in WayNodeList)
            {
                osmway o = new osmway();

                o.id = way.Attributes["id"].Value;
                this.arrWayId.Add(o.id);
                // Selects the ref attribute of each nd child, in the way's node order.
                XmlNodeList NdRefNodeList = way.SelectNodes("nd/@ref");
                foreach (XmlNode NdRef in NdRefNodeList)
                {
                    // References to nodes absent from the file are skipped, so a way can hold
                    // fewer nodes than it lists.
                    if (this.nodeDict.ContainsKey(NdRef.Value))
                    {
                        o.arrOsmNode.Add(this.nodeDict[NdRef.Value]);
                        // Remove does nothing for an id that another way has already taken out.
                        this.solitaireNodeDict.Remove(NdRef.Value);
                    }
                }

                XmlNodeList tagNodeList = way.SelectNodes("tag");
                foreach (XmlNode tag in tagNodeList)
                {
                    o.tag.Add(tag.Attributes["k"].Value, tag.Attributes["v"].Value);
                }

                // A repeated way id throws here, after its id has already been added to arrWayId.
                this.wayDict.Add(o.id, o);
            }
            stopWatch.Stop();
            Console.WriteLine("Storing all ways in a dictionary. It took {0} ms", stopWatch.ElapsedMilliseconds);
            // Solitaire ids are collected only after all ways have run, so the list holds only
            // nodes that no way references.
            foreach (KeyValuePair<string, osmnode> pair in this.solitaireNodeDict)
            {
                this.arrSolitaireNodeId.Add(pair.Key);
            }
            //These relations are added last because they have to be based on existing ways
            stopWatch.Restart();
            foreach (XmlNode relation in RelationNodeList)
            {
                osmrelation o = ParseOsmRelation(relation);
                this.relationDict.Add(o.id, o);
            }
            stopWatch.Stop();
            Console.WriteLine("Storing all relations in a dictionary. It took {0} ms", stopWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Reads a relation's way members by role into id lists, ignoring node and relation members
        /// and keeping way ids as strings that are not linked to wayDict. The relation's id is
        /// added to arrRelationId before its tags are checked.
        /// </summary>
        public osmrelation ParseOsmRelation(XmlNode relationNode)
        {
            osmrelation rel = new osmrelation();

            rel.id = relationNode.Attributes["id"].Value;
            this.arrRelationId.Add(rel.id);

            XmlNodeList OutlineMemberNodeList = relationNode.SelectNodes("member[@type='way' and @role='outline']/@ref");
            foreach (XmlNode OutlineMember in OutlineMemberNodeList)
                rel.outline.Add(OutlineMember.Value);

            XmlNodeList outerMemberNodeList = relationNode.SelectNodes("member[@type='way' and @role='outer']/@ref");
            foreach (XmlNode outerMember in outerMemberNodeList)
                rel.outer.Add(outerMember.Value);

            XmlNodeList innerMemberNodeList = relationNode.SelectNodes("member[@type='way' and @role='inner']/@ref");
            foreach (XmlNode innerMember in innerMemberNodeList)
                rel.inner.Add(innerMember.Value);

            // part gets way members with any other role, including an empty role attribute, while
            // by XPath rules a member with no role attribute matches none of the four queries.
            XmlNodeList PartMemberNodeList = relationNode.SelectNodes("member[@type='way' and @role!='inner' and @role!='outer' and @role!='outline']/@ref");
            foreach (XmlNode PartMember in PartMemberNodeList)
                rel.part.Add(PartMember.Value);

            XmlNodeList tagNodeList = relationNode.SelectNodes("tag");
            // A relation without tags has its id removed from the relation id list.
            if (tagNodeList.Count == 0) this.arrRelationId.Remove(rel.id);
            foreach (XmlNode tag in tagNodeList)
            {
                rel.tag.Add(tag.Attributes["k"].Value, tag.Attributes["v"].Value);
            }

            // ParseOsm still stores a tagless relation, so getRelation finds it even though the id
            // list omits it.
            return rel;
        }

        /// <summary>
        /// Moves nodes so that the projection of (shiftLon, shiftLat) becomes the new 0,0. Pass the
        /// projection string used by ParseOsm so both sets of coordinates share units: a shift
        /// point projecting to (1000, 2000) moves a node at (1500, 2500) to (500, 500).
        /// </summary>
        public void ShiftNodes(double shiftLon, double shiftLat, string projectionType, double lonOrigin, double latOrigin)
        {
            ProjectionInfo pi_WGS84 = ProjectionInfo.FromProj4String("+proj=longlat +datum=WGS84 +no_defs");
            ProjectionInfo pi_Dest = ProjectionInfo.FromProj4String(projectionType);
            GeoPoint gpt = new GeoPoint();
            gpt.lon = shiftLon;
            gpt.lat = shiftLat;
            gpt.lonOrigin = lonOrigin;
            gpt.latOrigin = latOrigin;
            double[] projectedPoint = { gpt.lon, gpt.lat };
            double[] z = new double[1];
            Reproject.ReprojectPoints(projectedPoint, z, pi_WGS84, pi_Dest, 0, 1);
            gpt.x = (projectedPoint[0]);
            gpt.y = (projectedPoint[1]);

            // Way members and solitaire nodes are the same objects as nodeDict's values, so they
            // move too.
            foreach (var node in this.nodeDict)
            {
                node.Value.geopoint.x -= gpt.x;
                node.Value.geopoint.y -= gpt.y;
            }
        }

    }
}
